using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ThirdParty.Revit
{
    /// <summary>
    /// Binds one parameter definition to a set of categories of a document, as an instance or a
    /// type parameter.
    /// </summary>
    public class SharedParameterBindingManager
    {
        private readonly List<BuiltInCategory> categories = new List<BuiltInCategory>();

        public Definition Definition { get; set; }

        /// <summary>
        /// Whether users are meant to see the parameter; Revit keeps visibility on the definition
        /// (the VISIBLE column of the shared parameter file), so binding does not change it.
        /// </summary>
        public bool UserVisible { get; set; }

        public bool Instance { get; set; } = true;

        public void AddCategory(BuiltInCategory category)
        {
            categories.Add(category);
        }

        /// <summary>
        /// Binds the definition to the added categories; when it is already bound, the binding is
        /// replaced by one that keeps its categories and adds the new ones. Needs an open
        /// transaction.
        /// </summary>
        public void AddOrUpdateBindings(Document doc)
        {
            var categorySet = new CategorySet();
            foreach (var category in categories)
                categorySet.Insert(doc.Settings.Categories[category]);

            var bindings = doc.ParameterBindings;
            var bound = bindings.Contains(Definition);
            if (bound && bindings[Definition] is ElementBinding existing)
                foreach (Category category in existing.Categories)
                    categorySet.Insert(category);

            Binding binding = Instance ? new InstanceBinding(categorySet) : new TypeBinding(categorySet);
            if (bound)
                bindings.ReInsert(Definition, binding, Definition.ParameterGroup);
            else
                bindings.Insert(Definition, binding, Definition.ParameterGroup);
        }
    }
}
