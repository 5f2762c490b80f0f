/*
 * Pick filter that allows any element but accepts only references to surfaces, so a face pick
 * returns faces and not edges or points.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System;

namespace RalveZo.Revit.SelectionFilters
{
    public class FaceSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            return true;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            if (reference.ElementReferenceType.Equals(ElementReferenceType.REFERENCE_TYPE_SURFACE))
            {
                return true;
            }
            return false;
        }

    }
}
