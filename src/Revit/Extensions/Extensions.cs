using Autodesk.Revit.DB;
using Autodesk.Revit.DB.IFC;
using Autodesk.Revit.UI;
using RalveZo.Common.Enums.Revit;
using RalveZo.Common.Structs;
using RalveZo.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;


namespace RalveZo.Revit.Extensions
{
    /// <summary>
    /// Extension helpers that bridge Revit API types and the add-in's own id, storage-type and
    /// parameter types.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Returns Element Reference of linked or host element
        /// For linked elements: returns linkinstance Element Id
        /// If none found: returns Invalid Element Id Reference
        /// </summary>
        /// <param name="elementRef"></param>
        /// <param name="linkInstanceId"></param>
        /// <returns></returns>
        public static ElementId GetElementId(this Reference elementRef, out ElementId linkInstanceId)
        {
            linkInstanceId = ElementId.InvalidElementId;
            // A reference into a linked model carries the link instance in ElementId and the
            // element inside the link in LinkedElementId; a host reference has an invalid
            // LinkedElementId.
            if (elementRef.LinkedElementId != null && elementRef.LinkedElementId != ElementId.InvalidElementId)
            {
                linkInstanceId = elementRef.ElementId;
                return elementRef.LinkedElementId;
            }

            return elementRef.ElementId;
        }


        /// <summary>
        /// Returns Element from Document or linkedDocument
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="elementRef"></param>
        /// <param name="linkedDocument"></param>
        /// <returns></returns>
        public static Element GetElement(this Document doc, Reference elementRef, out Document linkedDocument)
        {
            linkedDocument = null;
            ElementId elementId = elementRef.GetElementId(out ElementId eId);

            // A valid link instance id means the element lives in the link document, so it must be
            // resolved there, not in the host.
            if (eId != ElementId.InvalidElementId)
            {
                RevitLinkInstance rvtLinkInstance = doc.GetElement(eId) as RevitLinkInstance;
                // No link instance under that id, or a link that is not loaded, gives no element.
                linkedDocument = rvtLinkInstance?.GetLinkDocument();
                return linkedDocument?.GetElement(elementId);
            }

            return doc.GetElement(elementId);
        }


        public static EvolveElementId ToEvolveElementId(this ElementId id)
        {
            return new EvolveElementId(id.IntegerValue);
        }

        public static ElementId ToElementId(this EvolveElementId id)
        {
            return new ElementId(id.Id);
        }


        public static ParameterStorageType ToEvolveParameterStorageType(this StorageType st)
        {
            switch (st)
            {
                case StorageType.Integer:
                    return ParameterStorageType.Integer;
                case StorageType.Double:
                    return ParameterStorageType.Double;
                case StorageType.String:
                    return ParameterStorageType.String;
                case StorageType.ElementId:
                    return ParameterStorageType.ElementId;
                default:
                    // Storage types with no counterpart map to -1, which callers must treat as "no
                    // type".
                    return (ParameterStorageType)(-1);
            }
        }


        /// <summary>
        /// Gets sketch elements from host element which have geometry sketch
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static IList<Sketch> GetSketchElementsFromElement(this Element e)
        {
            Document doc = e.Document;
            IList<Sketch> sketches = new List<Sketch>();

            // Transactions cannot be started while the document is already modifiable, so in that
            // case an empty list is returned.
            if (!doc.IsModifiable)
            {
                ICollection<ElementId> deletedIds;
                using (Transaction tx = new Transaction(doc))
                {
                    // Deleting the element and rolling back reveals every dependent element,
                    // including its sketches, without changing the model.
                    tx.Start("ROLL BACK DELETE");
                    deletedIds = doc.Delete(e.Id);
                    tx.RollBack();
                }

                // The ids are read after the rollback, so they refer to elements that exist again.
                foreach (ElementId id in deletedIds)
                {
                    Sketch s = doc.GetElement(id) as Sketch;
                    if (s != null)
                    {
                        sketches.Add(s);
                    }
                }
            }
            return sketches;
        }

        /// <summary>
        /// Checks if wall has a custom profile
        /// </summary>
        /// <param name="w"></param>
        /// <returns></returns>
        public static bool HasCustomProfile(this Wall w)
        {
            return ExporterIFCUtils.HasElevationProfile(w);
        }

        /// <summary>
        /// Sets the failures preprocessor on the transaction's failure handling options.
        /// </summary>
        /// <param name="t"></param>
        /// <param name="preprocessor"></param>
        /// <returns></returns>
        public static Transaction SetFailurePreprocessor(this Transaction t, IFailuresPreprocessor preprocessor)
        {
            var failureOptions = t.GetFailureHandlingOptions();
            failureOptions = failureOptions.SetFailuresPreprocessor(preprocessor);
            t.SetFailureHandlingOptions(failureOptions);
            return t;
        }

        /// <summary>
        /// Reads the parameter value according to its storage type and casts it to T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="p"></param>
        /// <returns></returns>
        public static T GetValue<T>(this Parameter p)
        {
            object value = null;
            switch (p.StorageType)
            {
                case StorageType.Integer:
                    value = p.AsInteger();
                    break;
                case StorageType.Double:
                    value = p.AsDouble();
                    break;
                case StorageType.String:
                    // Some string parameters hold no stored string but do have a display value, so
                    // the display text is used as a fallback.
                    value = p.AsString() == null ? p.AsValueString() : p.AsString();
                    break;
                case StorageType.ElementId:
                    value = p.AsElementId();
                    break;
                case StorageType.None:
                    break;
            }
            // An unboxing cast: T must match the stored type exactly, for example GetValue<int> on
            // a Double parameter throws InvalidCastException. StorageType.None yields null, which
            // throws for value-type T.
            return (T)value;
        }

        /// <summary>
        /// Reads the parameter value according to its storage type
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static object GetValue(this Parameter p)
        {
            return p.GetValue<object>();
        }

        /// <summary>
        /// Sets the parameter value according to its storage type
        /// </summary>
        /// <param name="p"></param>
        /// <param name="o"></param>
        /// <returns></returns>
        public static bool Set(this Parameter p, object o)
        {
            if (p.IsReadOnly)
            {
                return false;
            }

            try
            {
                switch (p.StorageType)
                {
                    case StorageType.None:
                        return false;
                    case StorageType.Integer:
                        // The unboxing casts throw on a mismatched boxed type, for example a long
                        // for an Integer parameter; the catch below reports this through the error
                        // dialog.
                        return p.Set((int)o);
                    case StorageType.Double:
                        return p.Set((double)o);
                    case StorageType.String:
                        return p.Set(o.ToString());
                    case StorageType.ElementId:
                        ElementId id = o as ElementId;
                        if (id != null)
                        {
                            return p.Set(id);
                        }
                        // Anything that is not an ElementId must be a boxed int, which is wrapped
                        // as an ElementId.
                        return p.Set(SystemExtensions.ToElementId((int)o));
                    default:
                        return false;
                }
            }
            catch (Exception)
            {
                // The result of the error dialog becomes the return value of this call.
                return UIUtil.ShowRevitParameterError(p, o);
            }
        }

        /// <summary>
        /// Copies the value of the old parameter to the new parameter
        /// </summary>
        /// <param name="newParam"></param>
        /// <param name="oldParameter"></param>
        /// <returns></returns>
        public static bool Set(this Parameter newParam, Parameter oldParameter)
        {
            object value = null;
            StorageType storageType = newParam.StorageType;
            // The value is read using the target parameter's storage type, so both parameters
            // should share a storage type; otherwise the values read are not meaningful.
            switch (storageType)
            {
                case StorageType.Integer:
                    value = oldParameter.AsInteger();
                    break;
                case StorageType.Double:
                    value = oldParameter.AsDouble();
                    break;
                case StorageType.String:
                    // Unlike GetValue, there is no display-string fallback here; a null string
                    // reaches Set(object) and throws NullReferenceException inside its try.
                    value = oldParameter.AsString();
                    break;
                case StorageType.ElementId:
                    value = oldParameter.AsElementId();
                    break;
                case StorageType.None:
                    break;
            }

            try
            {
                return Set(newParam, value);
            }
            catch (Exception ex)
            {
                UIUtil.ShowRevitDialogExceptionError(ex);
                return false;
            }
        }

        public static Parameter GetParameterById(this Element e, int elementId)
        {
            EvolveElementId id = elementId.ToEvolveElementId();
            return e.GetParameterById(id.ToElementId());
        }

        /// <summary>
        /// Finds parameter by id on the element, falling back to its type element
        /// </summary>
        /// <param name="e"></param>
        /// <param name="elementId"></param>
        /// <returns></returns>
        public static Parameter GetParameterById(this Element e, ElementId elementId)
        {
            // Parameter ids are compared by value; an instance parameter takes precedence over a
            // type parameter with the same id.
            Parameter param = e.Parameters.Cast<Parameter>().FirstOrDefault(p => p.Id.Equals(elementId));
            if (param == null)
            {
                // An element without a type returns an invalid id, so GetElement yields null and
                // the lookup ends.
                Element typeElement = e.Document.GetElement(e.GetTypeId());
                if (typeElement != null)
                {
                    ParameterSet typeParams = typeElement.Parameters;
                    param = typeParams?.Cast<Parameter>().FirstOrDefault(p => p.Id.Equals(elementId));
                }
            }
            return param;
        }

    }
}
