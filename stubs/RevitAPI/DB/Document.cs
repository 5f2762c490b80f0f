// Stand-in for the Revit document model (Autodesk.Revit.DB): elements by ElementId, categories, transactions with rollback, collectors and filters, references and ray casts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.Exceptions;

namespace Autodesk.Revit.DB
{
    public partial class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInParameter parameterId) : this((int)parameterId) { }
        public ElementId(BuiltInCategory categoryId) : this((int)categoryId) { }
        public int IntegerValue { get; }
        public static ElementId InvalidElementId => new ElementId(-1);
        public bool Equals(ElementId other) => other is not null && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => IntegerValue;
        public int CompareTo(ElementId other) => IntegerValue.CompareTo(other.IntegerValue);
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override string ToString() => IntegerValue.ToString();
    }

    public partial class Document
    {
        internal readonly Dictionary<int, Element> elements = new Dictionary<int, Element>();
        readonly Dictionary<BuiltInCategory, Category> categories = new Dictionary<BuiltInCategory, Category>();
        int nextId = 1;
        internal Transaction transaction;
        internal ElementId activeViewId = ElementId.InvalidElementId;

        internal Document(Application application, string title, bool isFamily)
        {
            Application = application;
            Title = title;
            Settings = new Settings(this);
            ParameterBindings = new BindingMap(this);
            Create = new Creation.Document(this);
            if (isFamily) FamilyManager = new FamilyManager(this);
        }

        public Application Application { get; }
        public string Title { get; }
        public FamilyManager FamilyManager { get; }
        public Settings Settings { get; }
        public BindingMap ParameterBindings { get; }
        public Creation.Document Create { get; }
        public bool IsModifiable => transaction != null;
        public View ActiveView => GetElement(activeViewId) as View;
        /// <summary>
        /// The first project location in the table is taken here, while Revit's active location is
        /// whichever one was made current, not necessarily the first.
        /// </summary>
        public ProjectLocation ActiveProjectLocation => elements.Values.OfType<ProjectLocation>().FirstOrDefault();

        public Element GetElement(ElementId id) => id is not null && elements.TryGetValue(id.IntegerValue, out var e) ? e : null;
        public Element GetElement(string uniqueId) => elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);

        public ICollection<ElementId> Delete(ElementId elementId) => Delete(new List<ElementId> { elementId });
        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            CheckModifiable();
            var deleted = new List<ElementId>();
            var todo = new Queue<ElementId>(elementIds);
            while (todo.Count > 0)
            {
                var id = todo.Dequeue();
                if (!elements.Remove(id.IntegerValue)) continue;
                deleted.Add(id);
                foreach (var d in elements.Values.Where(e => e.DependsOn(id))) todo.Enqueue(d.Id);
            }
            if (!deleted.Any()) throw new Exceptions.ArgumentException("The elements do not exist in the document.");
            return deleted;
        }

        /// <summary>The stand-in derives geometry on demand, so regeneration only checks that the document is modifiable.</summary>
        public void Regenerate() => CheckModifiable();

        internal void CheckModifiable()
        {
            if (!IsModifiable) throw new ModificationOutsideTransactionException("No transaction is open: the document cannot be changed.");
        }

        internal T Add<T>(T element) where T : Element
        {
            CheckModifiable();
            return Seed(element);
        }

        internal T Seed<T>(T element) where T : Element
        {
            element.Id = new ElementId(nextId++);
            element.UniqueId = Guid.NewGuid().ToString() + "-" + element.Id.IntegerValue.ToString("x8");
            elements.Add(element.Id.IntegerValue, element);
            if (element is View v && !(v is ViewSheet)) Seed(new ViewCropRegion(v));
            return element;
        }

        internal IEnumerable<Element> All => elements.Values.OrderBy(e => e.Id.IntegerValue).ToList();

        internal Category GetCategory(BuiltInCategory bic)
        {
            if (bic == BuiltInCategory.INVALID || !Enum.IsDefined(typeof(BuiltInCategory), bic)) return null;
            if (!categories.TryGetValue(bic, out var c)) categories[bic] = c = new Category(this, bic);
            return c;
        }

        /// <summary>Snapshot of the model; the returned action restores it (used by rollback).</summary>
        internal Action Save()
        {
            var table = new Dictionary<int, Element>(elements);
            var restores = elements.Values.Select(e => e.Save()).ToList();
            var bindings = ParameterBindings.entries.ToList();
            var famParams = FamilyManager?.parameters.ToList();
            return () =>
            {
                elements.Clear();
                foreach (var kv in table) elements.Add(kv.Key, kv.Value);
                restores.ForEach(r => r());
                ParameterBindings.entries.Clear(); ParameterBindings.entries.AddRange(bindings);
                if (famParams != null) { FamilyManager.parameters.Clear(); FamilyManager.parameters.AddRange(famParams); }
            };
        }
    }

    public partial class Element
    {
        internal Element(Document document, BuiltInCategory category) { Document = document; bic = category; }
        internal BuiltInCategory bic;
        internal string name = "";
        internal ElementId typeId = ElementId.InvalidElementId;
        internal ElementId parentId = ElementId.InvalidElementId;
        internal Dictionary<int, Parameter> parms = new Dictionary<int, Parameter>();

        public Document Document { get; }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public string UniqueId { get; internal set; }
        public Category Category => Document.GetCategory(bic);
        public virtual string Name { get => name; set { Document.CheckModifiable(); name = value; } }
        public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;
        public ElementId OwnerViewId { get; internal set; } = ElementId.InvalidElementId;
        public Location Location { get; internal set; }
        public ElementId GetTypeId() => typeId;

        internal bool DependsOn(ElementId id) => parentId == id || typeId == id || (LevelId == id && !(this is Level)) || OwnerViewId == id;

        internal Parameter AddParameter(BuiltInParameter bip, string paramName, StorageType storage, object value, bool readOnly = false)
        {
            var p = new Parameter(this, new InternalDefinition(paramName, bip), storage, value) { IsReadOnly = readOnly };
            parms[(int)bip] = p;
            return p;
        }

        internal IList<Parameter> AllParameters()
        {
            foreach (var def in Document.ParameterBindings.DefinitionsFor(this))
                if (!parms.ContainsKey(def.Id.IntegerValue))
                    parms[def.Id.IntegerValue] = new Parameter(this, def, Parameter.StorageOf(def.ParameterType), null);
            return parms.Values.Where(p => !(p.Definition is InternalDefinition d && d.GUID.HasValue) || Document.ParameterBindings.Applies(p.Definition, this)).ToList();
        }

        public ParameterSet Parameters => new ParameterSet(AllParameters());
        public IList<Parameter> GetOrderedParameters() => AllParameters().OrderBy(p => p.Definition.Name).ToList();
        public Parameter get_Parameter(BuiltInParameter parameterId) => parms.TryGetValue((int)parameterId, out var p) ? p : null;
        public Parameter get_Parameter(Guid guid) => AllParameters().FirstOrDefault(p => p.SharedGuid == guid);

        /// <summary>The element's own geometry in model coordinates; none by default.</summary>
        internal virtual IEnumerable<GeometryObject> Geometry(Options options) => Enumerable.Empty<GeometryObject>();

        public GeometryElement get_Geometry(Options options)
        {
            var items = Geometry(options ?? new Options()).ToList();
            if (items.Count == 0) return null;
            if (options?.ComputeReferences == true)
                foreach (var g in items)
                    if (g is Solid s)
                    {
                        foreach (var f in s.faces) f.Reference = new Reference(this) { ElementReferenceType = ElementReferenceType.REFERENCE_TYPE_SURFACE, geometry = f };
                    }
                    else if (g is Curve c) c.Reference = new Reference(this) { ElementReferenceType = ElementReferenceType.REFERENCE_TYPE_LINEAR, geometry = c };
            return new GeometryElement(items);
        }

        internal IEnumerable<XYZ> GeometryPoints(Options options) => Geometry(options).SelectMany(g =>
            g is Solid s ? s.faces.SelectMany(f => f.loops.SelectMany(l => l)) : g is Curve c && c.IsBound ? c.Tessellate() : Enumerable.Empty<XYZ>());

        public virtual BoundingBoxXYZ get_BoundingBox(View view) => GeometryMath.Box(GeometryPoints(new Options { View = view }));

        public IList<ElementId> GetDependentElements(ElementFilter filter)
        {
            var found = new List<ElementId>();
            var todo = new Queue<ElementId>(new[] { Id });
            while (todo.Count > 0)
            {
                var id = todo.Dequeue();
                foreach (var d in Document.All.Where(e => e.DependsOn(id) && !found.Contains(e.Id))) { found.Add(d.Id); todo.Enqueue(d.Id); }
            }
            return found.Where(i => filter == null || filter.PassesFilter(Document.GetElement(i))).ToList();
        }

        public GeometryObject GetGeometryObjectFromReference(Reference reference) => reference.ElementId == Id ? reference.geometry : null;

        /// <summary>Moves or turns the element; the default moves its location.</summary>
        internal virtual void Place(Transform transform) => Location?.Apply(transform);

        internal Element Copy()
        {
            var c = (Element)MemberwiseClone();
            c.parms = parms.ToDictionary(kv => kv.Key, kv => kv.Value.CopyFor(c));
            c.Location = Location?.CloneFor(c);
            return c;
        }

        internal Action Save()
        {
            var clone = MemberwiseClone();
            var location = Location;
            var locationClone = location?.Clone();
            var parameters = parms.ToList();
            var values = parameters.Select(kv => kv.Value.value).ToArray();
            return () =>
            {
                CopyFields(clone, this);
                if (location != null) CopyFields(locationClone, location);
                parms.Clear();
                for (int i = 0; i < parameters.Count; i++) { parms.Add(parameters[i].Key, parameters[i].Value); parameters[i].Value.value = values[i]; }
            };
        }

        internal static void CopyFields(object from, object to)
        {
            for (var t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(to, f.GetValue(from));
        }
    }

    public partial class ElementType : Element
    {
        internal ElementType(Document document, BuiltInCategory category) : base(document, category) { }
    }

    public partial class Category
    {
        readonly Document document;
        /// <summary>
        /// The name is the enum name minus its first four characters, so OST_CurtainWallMullions
        /// gives CurtainWallMullions, while Revit gives the localized display name, Curtain Wall
        /// Mullions.
        /// </summary>
        internal Category(Document document, BuiltInCategory bic) { this.document = document; Id = new ElementId(bic); Name = bic.ToString().Substring(4); }
        public ElementId Id { get; }
        public string Name { get; }
        public static Category GetCategory(Document document, BuiltInCategory categoryId) => document.GetCategory(categoryId);
        public override string ToString() => Name;
    }

    public partial class Settings
    {
        internal Settings(Document document) { Categories = new Categories(document); }
        public Categories Categories { get; }
    }

    public partial class Categories
    {
        readonly Document document;
        internal Categories(Document document) { this.document = document; }
        public Category this[BuiltInCategory categoryId] =>
            document.GetCategory(categoryId) ?? throw new Exceptions.InvalidOperationException("The category does not exist in the document.");
    }

    public partial class CategorySet : IEnumerable
    {
        readonly List<Category> items = new List<Category>();
        public bool Insert(Category item) { if (item == null) throw new Exceptions.ArgumentNullException("item"); if (items.Contains(item)) return false; items.Add(item); return true; }
        public bool Contains(Category item) => items.Contains(item);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class ElementArray : IEnumerable
    {
        internal readonly List<Element> items = new List<Element>();
        public void Append(Element item) => items.Add(item);
        public bool IsEmpty => items.Count == 0;
        public Element this[int index] =>
            index >= 0 && index < items.Count ? items[index] : throw new Exceptions.ArgumentOutOfRangeException("index");
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class Transaction : IDisposable
    {
        readonly Document document;
        string name;
        TransactionStatus status = TransactionStatus.Uninitialized;
        FailureHandlingOptions failureOptions = new FailureHandlingOptions();
        Action restore;

        public Transaction(Document document) { this.document = document; }
        public Transaction(Document document, string name) : this(document) { this.name = name; }
        public bool HasStarted() => status == TransactionStatus.Started;
        public TransactionStatus Start() => Start(name);
        public TransactionStatus Start(string transactionName)
        {
            if (document.IsModifiable || HasStarted())
                throw new Exceptions.InvalidOperationException("Starting a new transaction is not permitted: another transaction is already open.");
            // No name check is made here, while Revit throws InvalidOperationException when a
            // transaction starts without a valid name, as Start() does after the document-only
            // constructor.
            name = transactionName;
            restore = document.Save();
            document.transaction = this;
            return status = TransactionStatus.Started;
        }
        public TransactionStatus Commit()
        {
            CheckStarted();
            var preprocessor = failureOptions.GetFailuresPreprocessor();
            var accessor = new FailuresAccessor(document);
            if (preprocessor != null && preprocessor.PreprocessFailures(accessor) == FailureProcessingResult.ProceedWithRollBack) return RollBack();
            document.transaction = null;
            document.Application.OnDocumentChanged(document);
            return status = TransactionStatus.Committed;
        }
        public TransactionStatus RollBack()
        {
            CheckStarted();
            restore();
            document.transaction = null;
            return status = TransactionStatus.RolledBack;
        }
        void CheckStarted()
        {
            if (!HasStarted()) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
        }
        public FailureHandlingOptions GetFailureHandlingOptions() => failureOptions;
        public void SetFailureHandlingOptions(FailureHandlingOptions options) => failureOptions = options;
        public void Dispose() { if (HasStarted()) RollBack(); }
    }

    /// <summary>A part of an open transaction that can be rolled back on its own.</summary>
    public partial class SubTransaction
    {
        readonly Document document;
        Action restore;

        public SubTransaction(Document document) { this.document = document; }
        public TransactionStatus Start()
        {
            if (!document.IsModifiable) throw new Exceptions.InvalidOperationException("A sub-transaction needs an open transaction.");
            restore = document.Save();
            return TransactionStatus.Started;
        }
        /// <summary>
        /// RollBack does not check that Start was called, so before Start the null restore action
        /// throws NullReferenceException, while Revit throws InvalidOperationException for a
        /// sub-transaction that has not started.
        /// </summary>
        public TransactionStatus RollBack()
        {
            restore();
            return TransactionStatus.RolledBack;
        }
    }

    public partial class FailureHandlingOptions
    {
        IFailuresPreprocessor preprocessor;
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor failuresPreprocessor) { preprocessor = failuresPreprocessor; return this; }
        public IFailuresPreprocessor GetFailuresPreprocessor() => preprocessor;
    }

    public partial interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public partial class FailuresAccessor
    {
        readonly Document document;
        internal FailuresAccessor(Document document) { this.document = document; }
        public Document GetDocument() => document;
    }

    public abstract partial class ElementFilter
    {
        public bool Inverted { get; protected set; }
        internal abstract bool Passes(Element element);
        public bool PassesFilter(Element element) => Passes(element) != Inverted;
        public bool PassesFilter(Document document, ElementId elementId) => PassesFilter(document.GetElement(elementId));
    }

    public abstract partial class ElementQuickFilter : ElementFilter { }
    public abstract partial class ElementSlowFilter : ElementFilter { }

    public partial class ElementCategoryFilter : ElementQuickFilter
    {
        public ElementCategoryFilter(BuiltInCategory category) : this(category, false) { }
        public ElementCategoryFilter(BuiltInCategory category, bool inverted) { CategoryId = new ElementId(category); Inverted = inverted; }
        public ElementId CategoryId { get; }
        internal override bool Passes(Element element) => (int)element.bic == CategoryId.IntegerValue;
    }

    public partial class ElementClassFilter : ElementQuickFilter
    {
        static readonly Type[] NotNative = { typeof(Room), typeof(Area), typeof(Mechanical.Space), typeof(RoomTag), typeof(AreaTag), typeof(Mechanical.SpaceTag) };
        public ElementClassFilter(Type type) : this(type, false) { }
        public ElementClassFilter(Type type, bool inverted)
        {
            if (NotNative.Contains(type)) throw new Exceptions.ArgumentException($"{type.Name} cannot be filtered by class; filter it with its own {type.Name}Filter.");
            ElementClass = type; Inverted = inverted;
        }
        public Type ElementClass { get; }
        internal override bool Passes(Element element) => ElementClass.IsInstanceOfType(element);
    }

    public partial class ElementIsElementTypeFilter : ElementQuickFilter
    {
        public ElementIsElementTypeFilter() { }
        public ElementIsElementTypeFilter(bool inverted) { Inverted = inverted; }
        internal override bool Passes(Element element) => element is ElementType;
    }

    public partial class LogicalOrFilter : ElementFilter
    {
        readonly IList<ElementFilter> filters;
        public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2) : this(new List<ElementFilter> { filter1, filter2 }) { }
        public LogicalOrFilter(IList<ElementFilter> filters) { this.filters = filters; }
        internal override bool Passes(Element element) => filters.Any(f => f.PassesFilter(element));
    }

    public partial class AreaFilter : ElementSlowFilter { internal override bool Passes(Element element) => element is Area; }
    public partial class AreaTagFilter : ElementSlowFilter { internal override bool Passes(Element element) => element is AreaTag; }

    public partial class FilteredElementCollector : IEnumerable<Element>
    {
        readonly IEnumerable<Element> source;
        readonly List<ElementFilter> filters = new List<ElementFilter>();

        public FilteredElementCollector(Document document) { source = document.All; }
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            var view = document.GetElement(viewId) as View ?? throw new Exceptions.ArgumentException("viewId is not a view.");
            source = document.All.Where(view.Shows).ToList();
        }
        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
        {
            if (elementIds.Count == 0) throw new Exceptions.ArgumentException("The input element set is empty.");
            source = elementIds.Select(document.GetElement).Where(e => e != null).ToList();
        }

        public FilteredElementCollector WherePasses(ElementFilter filter) { filters.Add(filter); return this; }
        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));
        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));
        public FilteredElementCollector WhereElementIsElementType() => WherePasses(new ElementIsElementTypeFilter());
        public FilteredElementCollector WhereElementIsNotElementType() => WherePasses(new ElementIsElementTypeFilter(true));
        /// <summary>
        /// Any collector is iterated here even with no filter, returning every element of its
        /// source, while Revit throws InvalidOperationException when elements are extracted from a
        /// collector that has no filter.
        /// </summary>
        IEnumerable<Element> Result() => source.Where(e => filters.All(f => f.PassesFilter(e)));
        public IList<Element> ToElements() => Result().ToList();
        public Element FirstElement() => Result().FirstOrDefault();
        public IEnumerator<Element> GetEnumerator() => Result().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class Reference
    {
        internal GeometryObject geometry;
        public Reference(Element element) { ElementId = element.Id; }
        public ElementId ElementId { get; internal set; }
        public ElementId LinkedElementId { get; internal set; } = ElementId.InvalidElementId;
        public ElementReferenceType ElementReferenceType { get; internal set; } = ElementReferenceType.REFERENCE_TYPE_NONE;
        public XYZ GlobalPoint { get; internal set; }
        public Reference CreateLinkReference(RevitLinkInstance revitLinkInstance) =>
            new Reference(revitLinkInstance)
            {
                LinkedElementId = ElementId, ElementReferenceType = ElementReferenceType, geometry = geometry,
                GlobalPoint = GlobalPoint == null ? null : revitLinkInstance.GetTotalTransform().OfPoint(GlobalPoint)
            };
    }

    public partial class ReferenceWithContext
    {
        readonly Reference reference;
        internal ReferenceWithContext(Reference reference, double proximity) { this.reference = reference; Proximity = proximity; }
        public double Proximity { get; }
        public Reference GetReference() => reference;
    }

    /// <summary>Casts rays against the faces of the elements a 3D view shows; levels are hit as horizontal planes within their extents.</summary>
    public partial class ReferenceIntersector
    {
        readonly ElementFilter filter;
        readonly FindReferenceTarget target;
        readonly View3D view;
        public ReferenceIntersector(ElementFilter filter, FindReferenceTarget targetType, View3D view3d) { this.filter = filter; target = targetType; view = view3d; }
        /// <summary>
        /// The flag is stored but never read by Find, so linked models are not searched, while in
        /// Revit setting it also returns hits on elements of linked documents.
        /// </summary>
        public bool FindReferencesInRevitLinks { get; set; }

        public IList<ReferenceWithContext> Find(XYZ origin, XYZ direction)
        {
            var dir = direction.Normalize();
            var hits = new List<ReferenceWithContext>();
            foreach (var e in view.Document.All.Where(e => !(e is ElementType) && filter.PassesFilter(e) && view.Shows(e)))
            {
                if (e is Level level)
                {
                    if (Math.Abs(dir.Z) < 1e-12) continue;
                    var t = (level.Elevation - origin.Z) / dir.Z;
                    var p = origin + dir * t;
                    var extents = level.get_BoundingBox(null);
                    if (t >= 0 && p.X >= extents.Min.X - 1e-6 && p.X <= extents.Max.X + 1e-6 && p.Y >= extents.Min.Y - 1e-6 && p.Y <= extents.Max.Y + 1e-6)
                        hits.Add(new ReferenceWithContext(new Reference(e) { GlobalPoint = p }, t));
                    continue;
                }
                foreach (var face in e.Geometry(new Options { View = view }).OfType<Solid>().SelectMany(s => s.faces))
                {
                    var den = face.FaceNormal.DotProduct(dir);
                    if (Math.Abs(den) < 1e-12) continue;
                    var t = (face.Origin - origin).DotProduct(face.FaceNormal) / den;
                    var pr = t >= 0 ? face.Project(origin + dir * t) : null;
                    if (pr == null) continue;
                    // Every target other than Face gets a plain element reference from a face hit
                    // here, so Edge, Curve and Mesh targets give no edge, curve or mesh references
                    // as they do in Revit.
                    var r = target == FindReferenceTarget.Face
                        ? new Reference(e) { ElementReferenceType = ElementReferenceType.REFERENCE_TYPE_SURFACE, geometry = face, GlobalPoint = pr.XYZPoint }
                        : new Reference(e) { GlobalPoint = pr.XYZPoint };
                    hits.Add(new ReferenceWithContext(r, t));
                }
            }
            return hits.OrderBy(h => h.Proximity).ToList();
        }

        public ReferenceWithContext FindNearest(XYZ origin, XYZ direction) => Find(origin, direction).FirstOrDefault();
    }

    public static partial class ElementTransformUtils
    {
        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle) =>
            Apply(document, elementId, Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));
        static void Apply(Document document, ElementId elementId, Transform transform)
        {
            document.CheckModifiable();
            var e = document.GetElement(elementId) ?? throw new Exceptions.ArgumentException("The element does not exist in the document.");
            e.Place(transform);
        }
    }
}
