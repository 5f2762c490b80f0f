// Stand-in for Revit parameters (Autodesk.Revit.DB): element parameters, definitions, shared parameter files in Revit's text format, bindings, family parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    public partial class Parameter
    {
        internal object value;
        /// <summary>Value derived from the model instead of stored (read through the parameter).</summary>
        internal Func<Parameter, object> compute;
        /// <summary>Model update after a successful Set.</summary>
        internal Action<Parameter> changed;
        internal Func<Parameter, bool> readOnlyWhen;
        bool readOnly;

        internal Parameter(Element element, Definition definition, StorageType storageType, object value)
        {
            Element = element; Definition = definition; StorageType = storageType; this.value = value;
        }

        public Element Element { get; private set; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public ElementId Id => (Definition as InternalDefinition)?.Id ?? ElementId.InvalidElementId;
        public bool IsReadOnly { get => readOnly || (readOnlyWhen?.Invoke(this) ?? false); internal set => readOnly = value; }
        internal Guid? SharedGuid => (Definition as InternalDefinition)?.GUID;
        public Guid GUID => (Definition as InternalDefinition)?.GUID ?? throw new Exceptions.InvalidOperationException("The parameter is not a shared parameter.");
        internal object Value() => compute != null ? compute(this) : value;
        public bool HasValue => Value() != null;

        public int AsInteger() => StorageType == StorageType.Integer && Value() is int i ? i : 0;
        public double AsDouble() => StorageType == StorageType.Double && Value() is double d ? d : 0;
        public string AsString() => StorageType == StorageType.String ? Value() as string : null;
        public ElementId AsElementId() => StorageType == StorageType.ElementId ? Value() as ElementId ?? ElementId.InvalidElementId : ElementId.InvalidElementId;
        public string AsValueString()
        {
            if (!HasValue) return null;
            switch (StorageType)
            {
                case StorageType.Integer: return Definition.ParameterType == ParameterType.YesNo ? (AsInteger() != 0 ? "Yes" : "No") : AsInteger().ToString();
                case StorageType.Double: return AsDouble().ToString("0.####");
                case StorageType.String: return AsString();
                case StorageType.ElementId: return AsElementId() == ElementId.InvalidElementId ? "None" : Element.Document.GetElement(AsElementId())?.Name;
                default: return null;
            }
        }

        public bool Set(int value) => SetValue(StorageType.Integer, value);
        public bool Set(double value) => SetValue(StorageType.Double, value);
        public bool Set(string value) => SetValue(StorageType.String, value);
        public bool Set(ElementId value) => SetValue(StorageType.ElementId, value);

        bool SetValue(StorageType storage, object newValue)
        {
            if (IsReadOnly) throw new Exceptions.InvalidOperationException("The parameter is read-only.");
            Element.Document.CheckModifiable();
            if (storage != StorageType) return false;
            value = newValue;
            changed?.Invoke(this);
            return true;
        }

        internal Parameter CopyFor(Element element) =>
            new Parameter(element, Definition, StorageType, value) { readOnly = readOnly, compute = compute, changed = changed, readOnlyWhen = readOnlyWhen };

        internal static StorageType StorageOf(ParameterType type)
        {
            switch (type)
            {
                case ParameterType.Invalid: return StorageType.None;
                case ParameterType.Text: case ParameterType.URL: return StorageType.String;
                case ParameterType.Integer: case ParameterType.YesNo: return StorageType.Integer;
                case ParameterType.Material: return StorageType.ElementId;
                default: return StorageType.Double;
            }
        }
    }

    public partial class ParameterSet : IEnumerable
    {
        readonly List<Parameter> items;
        internal ParameterSet(IEnumerable<Parameter> parameters) { items = parameters.ToList(); }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public abstract partial class Definition
    {
        public string Name { get; internal set; }
        public ParameterType ParameterType { get; internal set; }
        public BuiltInParameterGroup ParameterGroup { get; internal set; } = BuiltInParameterGroup.INVALID;
    }

    public partial class InternalDefinition : Definition
    {
        internal Guid? GUID;
        internal InternalDefinition(string name, BuiltInParameter builtIn) { Name = name; Id = new ElementId(builtIn); }
        internal InternalDefinition(SharedParameterElement element, ExternalDefinition source, BuiltInParameterGroup group)
        {
            Name = source.Name; ParameterType = source.ParameterType; ParameterGroup = group; GUID = source.GUID;
            Id = element.Id;
        }
        public ElementId Id { get; }
    }

    public partial class ExternalDefinition : Definition
    {
        public Guid GUID { get; internal set; }
        public bool Visible { get; internal set; } = true;
        public string Description { get; internal set; } = "";
        public bool UserModifiable { get; internal set; } = true;
    }

    public partial class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type) { Name = name; Type = type; }
        public string Name { get; set; }
        public ParameterType Type { get; set; }
        public Guid GUID { get; set; } = Guid.NewGuid();
        public bool Visible { get; set; } = true;
        public string Description { get; set; } = "";
        public bool UserModifiable { get; set; } = true;
    }

    /// <summary>A shared parameter file in Revit's tab-separated text format; every change is written back.</summary>
    public partial class DefinitionFile
    {
        internal readonly List<DefinitionGroup> groups = new List<DefinitionGroup>();
        Encoding encoding = Encoding.Unicode;

        internal DefinitionFile(string filename) { Filename = filename; Groups = new DefinitionGroups(this); }
        public string Filename { get; }
        public DefinitionGroups Groups { get; }

        internal static DefinitionFile Load(string path)
        {
            var file = new DefinitionFile(path);
            string[] paramHeader = null;
            using (var reader = new StreamReader(path, true))
            {
                reader.Peek();
                file.encoding = reader.CurrentEncoding;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var f = line.Split('\t');
                    if (f[0] == "*PARAM") paramHeader = f;
                    else if (f[0] == "GROUP" && f.Length >= 3) file.groups.Add(new DefinitionGroup(file, int.Parse(f[1]), f[2]));
                    else if (f[0] == "PARAM" && paramHeader != null)
                    {
                        string Col(string name) { var i = Array.IndexOf(paramHeader, name); return i >= 0 && i < f.Length ? f[i] : ""; }
                        var group = file.groups.First(g => g.id.ToString() == Col("GROUP"));
                        Enum.TryParse(Col("DATATYPE"), true, out ParameterType type);
                        group.definitions.Add(new ExternalDefinition
                        {
                            GUID = new Guid(Col("GUID")), Name = Col("NAME"), ParameterType = type,
                            Visible = Col("VISIBLE") != "0", Description = Col("DESCRIPTION"), UserModifiable = Col("USERMODIFIABLE") != "0"
                        });
                    }
                }
            }
            return file;
        }

        internal void Save()
        {
            var sb = new StringBuilder();
            sb.Append("# This is a Revit shared parameter file.\r\n# Do not edit manually.\r\n*META\tVERSION\tMINVERSION\r\nMETA\t2\t1\r\n*GROUP\tID\tNAME\r\n");
            foreach (var g in groups) sb.Append($"GROUP\t{g.id}\t{g.Name}\r\n");
            sb.Append("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\r\n");
            foreach (var g in groups)
                foreach (var d in g.definitions)
                    sb.Append($"PARAM\t{d.GUID}\t{d.Name}\t{d.ParameterType.ToString().ToUpperInvariant()}\t\t{g.id}\t{(d.Visible ? 1 : 0)}\t{d.Description}\t{(d.UserModifiable ? 1 : 0)}\r\n");
            File.WriteAllText(Filename, sb.ToString(), encoding);
        }
    }

    public partial class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        readonly DefinitionFile file;
        internal DefinitionGroups(DefinitionFile file) { this.file = file; }
        public DefinitionGroup this[string name] => file.groups.FirstOrDefault(g => g.Name == name);
        public DefinitionGroup Create(string name)
        {
            if (this[name] != null) throw new Exceptions.ArgumentException("A group with this name already exists.");
            var group = new DefinitionGroup(file, file.groups.Select(g => g.id).DefaultIfEmpty(0).Max() + 1, name);
            file.groups.Add(group);
            file.Save();
            return group;
        }
        public IEnumerator<DefinitionGroup> GetEnumerator() => file.groups.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class DefinitionGroup
    {
        internal readonly int id;
        internal readonly List<ExternalDefinition> definitions = new List<ExternalDefinition>();
        internal DefinitionGroup(DefinitionFile file, int id, string name) { this.id = id; Name = name; Definitions = new Definitions(file, this); }
        public string Name { get; }
        public Definitions Definitions { get; }
    }

    public partial class Definitions : IEnumerable<Definition>
    {
        readonly DefinitionFile file;
        readonly DefinitionGroup group;
        internal Definitions(DefinitionFile file, DefinitionGroup group) { this.file = file; this.group = group; }
        public Definition this[string name] => group.definitions.FirstOrDefault(d => d.Name == name);
        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (this[options.Name] != null || file.groups.Any(g => g.definitions.Any(d => d.GUID == options.GUID)))
                throw new Exceptions.ArgumentException("A definition with this name or GUID already exists.");
            var def = new ExternalDefinition
            {
                Name = options.Name, ParameterType = options.Type, GUID = options.GUID,
                Visible = options.Visible, Description = options.Description, UserModifiable = options.UserModifiable
            };
            group.definitions.Add(def);
            file.Save();
            return def;
        }
        public IEnumerator<Definition> GetEnumerator() => group.definitions.Cast<Definition>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract partial class Binding { }

    public abstract partial class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories; }
        public CategorySet Categories { get; set; }
        internal abstract bool AppliesTo(Element element);
    }

    public partial class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet categorySet) : base(categorySet) { }
        internal override bool AppliesTo(Element element) => !(element is ElementType) && Categories.Contains(element.Category);
    }

    public partial class TypeBinding : ElementBinding
    {
        public TypeBinding(CategorySet categorySet) : base(categorySet) { }
        internal override bool AppliesTo(Element element) => element is ElementType && Categories.Contains(element.Category);
    }

    public partial class ParameterElement : Element
    {
        internal ParameterElement(Document document) : base(document, BuiltInCategory.INVALID) { }
        internal InternalDefinition definition;
    }

    public partial class SharedParameterElement : ParameterElement
    {
        internal SharedParameterElement(Document document) : base(document) { }
        public Guid GuidValue => definition.GUID.Value;
        public static SharedParameterElement Lookup(Document document, Guid guid) =>
            document.All.OfType<SharedParameterElement>().FirstOrDefault(e => e.GuidValue == guid);
    }

    /// <summary>The document's parameter bindings; binding an external definition makes its SharedParameterElement.</summary>
    public partial class BindingMap
    {
        readonly Document document;
        internal readonly List<(InternalDefinition definition, ElementBinding binding)> entries = new List<(InternalDefinition, ElementBinding)>();
        internal BindingMap(Document document) { this.document = document; }

        int IndexOf(Definition key) => entries.FindIndex(e => e.definition == key || (key is ExternalDefinition x && e.definition.GUID == x.GUID));
        public bool Contains(Definition key) => IndexOf(key) >= 0;
        public Binding this[Definition key] { get { var i = IndexOf(key); return i >= 0 ? entries[i].binding : null; } }
        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            document.CheckModifiable();
            if (key == null) throw new Exceptions.ArgumentNullException("key");
            if (Contains(key)) return false;
            entries.Add((Resolve(key, parameterGroup), (ElementBinding)item));
            return true;
        }
        public bool ReInsert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            document.CheckModifiable();
            var i = IndexOf(key);
            if (i >= 0) entries[i] = (entries[i].definition, (ElementBinding)item);
            else entries.Add((Resolve(key, parameterGroup), (ElementBinding)item));
            return true;
        }

        InternalDefinition Resolve(Definition key, BuiltInParameterGroup group)
        {
            if (key is InternalDefinition d) return d;
            var ext = (ExternalDefinition)key;
            var element = SharedParameterElement.Lookup(document, ext.GUID) ?? document.Add(new SharedParameterElement(document) { name = ext.Name });
            return element.definition ??= new InternalDefinition(element, ext, group);
        }

        internal IEnumerable<InternalDefinition> DefinitionsFor(Element element) => entries.Where(e => e.binding.AppliesTo(element)).Select(e => e.definition);
        internal bool Applies(Definition definition, Element element) => entries.Any(e => e.definition == definition && e.binding.AppliesTo(element));
    }

    public partial class FamilyManager
    {
        readonly Document document;
        internal readonly List<FamilyParameter> parameters = new List<FamilyParameter>();
        internal FamilyManager(Document document) { this.document = document; }
        public IList<FamilyParameter> GetParameters() => parameters.ToList();
        public FamilyParameter AddParameter(ExternalDefinition familyDefinition, BuiltInParameterGroup parameterGroup, bool isInstance)
        {
            document.CheckModifiable();
            if (parameters.Any(p => p.Definition.Name == familyDefinition.Name || p.GUID == familyDefinition.GUID))
                throw new Exceptions.InvalidOperationException("The family already has a parameter with this name or GUID.");
            var p = new FamilyParameter(familyDefinition, isInstance);
            parameters.Add(p);
            return p;
        }
    }

    public partial class FamilyParameter
    {
        internal FamilyParameter(ExternalDefinition definition, bool isInstance) { Definition = definition; IsInstance = isInstance; }
        public Definition Definition { get; }
        public bool IsInstance { get; }
        public Guid GUID => ((ExternalDefinition)Definition).GUID;
    }
}
