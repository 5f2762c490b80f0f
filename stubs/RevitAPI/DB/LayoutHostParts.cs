// Stand-in for the Revit members Morphis's layout uses (Autodesk.Revit.DB and its Structure, Events, Attributes namespaces, Creation, ApplicationServices): filled regions, detail lines, family and group placement, type data, loop flipping, element sets, document-change events, command attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    /// <summary>A filled region: boundary loops drawn in its owner view, in its type's category.</summary>
    public partial class FilledRegion : Element
    {
        internal IList<CurveLoop> boundaries = new CurveLoop[0];
        internal FilledRegion(Document document, BuiltInCategory category) : base(document, category) { }

        public IList<CurveLoop> GetBoundaries() => boundaries.Select(CurveLoop.CreateViaCopy).ToList();
    }

    public partial class DetailCurve : CurveElement { internal DetailCurve(Document document) : base(document, BuiltInCategory.OST_Lines) { } }
    public partial class DetailLine : DetailCurve { internal DetailLine(Document document) : base(document) { } }

    public partial class ElementType
    {
        internal string familyName = "";
        public string FamilyName => familyName;

        /// <summary>The stand-in renders no thumbnails, so, as for a type without a preview, there is none.</summary>
        public Bitmap GetPreviewImage(Size size) => null;
    }

    public partial class FamilySymbol
    {
        internal bool active;
        public bool IsActive => active;
        public void Activate() { Document.CheckModifiable(); active = true; }
    }

    public partial class FamilyInstance
    {
        /// <summary>The instance's X axis (its hand), as placed and turned.</summary>
        public XYZ HandOrientation => transform.BasisX;
    }

    public partial class GroupType : ElementType { internal GroupType(Document document, BuiltInCategory category) : base(document, category) { } }

    /// <summary>A placed group, in its type's category.</summary>
    public partial class Group : Element { internal Group(Document document, BuiltInCategory category) : base(document, category) { } }

    public partial class CurveLoop
    {
        /// <summary>Runs the loop the other way: the curves reversed, in reverse order.</summary>
        public void Flip() => curves = curves.Select(c => c.CreateReversed()).Reverse().ToList();
    }

    /// <summary>Transactions run inside it become one step: rolling it back restores the model as it was at its start.</summary>
    public partial class TransactionGroup : IDisposable
    {
        readonly Document document;
        Action restore;
        TransactionStatus status = TransactionStatus.Uninitialized;

        public TransactionGroup(Document document) { this.document = document; }
        public bool HasStarted() => status == TransactionStatus.Started;

        public TransactionStatus Start(string transactionName)
        {
            if (HasStarted() || document.IsModifiable) throw new Exceptions.InvalidOperationException("The transaction group cannot be started: a transaction is open.");
            restore = document.Save();
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Assimilate() { CheckEnd(); return status = TransactionStatus.Committed; }

        public TransactionStatus RollBack() { CheckEnd(); restore(); return status = TransactionStatus.RolledBack; }

        void CheckEnd()
        {
            if (!HasStarted() || document.IsModifiable) throw new Exceptions.InvalidOperationException("The transaction group has not started or a transaction inside it is still open.");
        }

        public void Dispose() { if (HasStarted() && !document.IsModifiable) RollBack(); }
    }

    public partial class ElementSet : IEnumerable
    {
        readonly List<Element> items = new List<Element>();
        public bool Insert(Element element) { if (items.Contains(element)) return false; items.Add(element); return true; }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }
}

namespace Autodesk.Revit.DB.Events
{
    public partial class DocumentChangedEventArgs : EventArgs
    {
        readonly Document document;
        internal DocumentChangedEventArgs(Document document) { this.document = document; }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.Creation
{
    public partial class Document
    {
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            if (!symbol.IsActive) throw new Exceptions.ArgumentException("The symbol is not active.");
            var instance = document.Add(new FamilyInstance(document, symbol.bic) { typeId = symbol.Id, LevelId = level.Id, transform = Transform.CreateTranslation(location) });
            instance.Location = new LocationPoint(instance, location);
            return instance;
        }

        public Group PlaceGroup(XYZ location, GroupType groupType)
        {
            var group = document.Add(new Group(document, groupType.bic) { typeId = groupType.Id });
            group.Location = new LocationPoint(group, location);
            return group;
        }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        // Host part (not Revit API): raised once a transaction that changed the document has committed.
        internal void OnDocumentChanged(Document document) => DocumentChanged?.Invoke(this, new DocumentChangedEventArgs(document));
    }

    /// <summary>The application as add-ins see it at start-up; its events are the application's.</summary>
    public partial class ControlledApplication
    {
        readonly Application application;
        internal ControlledApplication(Application application) { this.application = application; }

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged
        {
            add => application.DocumentChanged += value;
            remove => application.DocumentChanged -= value;
        }
    }
}
