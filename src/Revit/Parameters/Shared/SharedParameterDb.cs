/*
 * Manages shared parameters for one document: it reads, creates and looks up definitions in the
 * application's shared parameter file, and binds them to categories or adds them to families.
 * Because the file is set application-wide, methods that need a particular file call
 * UpdateSharedParamFile to swap it in and call it again with the returned path to restore the
 * user's file. Binding methods open their own transaction only when the document is not already
 * modifiable, so they also work inside a caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.Common.Utils;
using RalveZo.Revit.UI;
using ThirdParty.Revit;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Category = Autodesk.Revit.DB.Category;
using Element = Autodesk.Revit.DB.Element;

namespace RalveZo.Revit.Parameters.Shared
{
    public class SharedParameterDb
    {
        /// <summary>
        /// The document that bindings, collectors and transactions act on, together with its
        /// application, which owns the shared parameter file setting.
        /// </summary>
        private Document doc;
        private Application application;

        public SharedParameterDb(Document doc)
        {
            this.doc = doc;
            application = doc.Application;
        }

        /// <summary>
        /// True only when the definition is already in the document's binding map and its binding
        /// covers the category. InstanceBinding and TypeBinding both count as ElementBinding.
        /// </summary>
        public bool CheckCategoryForSharedParameter(BuiltInCategory bc, ExternalDefinition sharedParamDef)
        {
            var existingBindings = doc.ParameterBindings;
            if (existingBindings.Contains(sharedParamDef))
            {
                var eb = existingBindings[sharedParamDef] as ElementBinding;
                if (eb is not null && eb.Categories.Contains(Category.GetCategory(doc, bc)))
                    return true;
            }

            return false;
        }

        public bool CheckCategoryForSharedParameter(BuiltInCategory bc, string guid)
        {
            var id = new Guid(guid);
            // Checks only the first element of the category, type or instance. An empty category
            // gives false.
            var ele = new FilteredElementCollector(doc).OfCategory(bc).FirstElement();
            return ele?.get_Parameter(id) is not null;
        }

        /// <summary>
        /// Return true if parameter with guid exists on element (type or instance).
        /// </summary>
        /// <param name="sharedParamPath"></param>
        /// <param name="e"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        public bool CheckElementForSharedParameter(string sharedParamPath, Element e, string guid)
        {
            //save user sharedparamfile
            if (UpdateSharedParamFile(sharedParamPath, out var userSharedParamPath))
            {
                //check if it has the parameter
                if (e.get_Parameter(new Guid(guid)) is null) //if it doesn't add it to whole category
                {
                    // The element must have a category. Its integer id is read as the
                    // BuiltInCategory to bind.
                    var cat = (BuiltInCategory)e.Category.Id.IntegerValue;
                    AddSharedParameterToCategoryInProject(sharedParamPath, cat, guid);
                }

                //reset file
                UpdateSharedParamFile(userSharedParamPath, out var p);
            }

            // Read again after any binding, so the result reflects whether the parameter now
            // reaches this element, including when the swap failed.
            return e.get_Parameter(new Guid(guid)) is not null; //if it has the parameter return true
        }

        public void AddSharedParameterToCategoryInProject(string sharedParamPath, BuiltInCategory bc, string guid)
        {
            // The definition is looked up by GUID in the swapped-in file. The user's file is put
            // back only if the swap succeeded.
            if (UpdateSharedParamFile(sharedParamPath, out var userSharedParamPath))
            {
                var def = GetExternalDefinitionFromCurrentSharedParamFileByGuid(guid);
                AddSharedParameterToProject(def, new List<BuiltInCategory> { bc }); //add to project

                //reset file
                UpdateSharedParamFile(userSharedParamPath, out _);
            }
        }

        public IEnumerable<ExternalDefinition> GetAllSharedParameters()
        {
            var paramsList = new List<ExternalDefinition>();

            // Returns an empty list when the configured file path does not exist, rather than
            // opening it.
            if (File.Exists(application.SharedParametersFilename))
            {
                var defFile = application.OpenSharedParameterFile();
                foreach (DefinitionGroup group in defFile.Groups)
                    paramsList.AddRange(group.Definitions.Cast<ExternalDefinition>());
            }

            return paramsList;
        }

        public IEnumerable<ExternalDefinition> GetSharedParametersInGroup(string groupName)
        {
            // Unlike GetAllSharedParameters, this opens the file without checking that the path
            // exists. A missing group gives an empty list.
            var group = application.OpenSharedParameterFile().Groups
                .FirstOrDefault(g => g.Name == groupName);
            IList<ExternalDefinition> parametersList = new List<ExternalDefinition>();
            if (group is not null)
                foreach (ExternalDefinition definition in group.Definitions)
                    parametersList.Add(definition);
            return parametersList;
        }

        /// <summary>
        /// Adds a new definition with this name and type to the group, which writes it into the
        /// current shared parameter file.
        /// </summary>
        public ExternalDefinition MakeSharedParam(string name, ParameterType type, DefinitionGroup group)
        {
            var defOps = new ExternalDefinitionCreationOptions(name, type);
            var ed = group.Definitions.Create(defOps) as ExternalDefinition;
            return ed;
        }

        /// <summary>
        /// Creates the group in the file that is currently set as the application's shared
        /// parameter file.
        /// </summary>
        public DefinitionGroup MakeDefinitionGroup(string name) => application.OpenSharedParameterFile().Groups.Create(name);

		/// <summary>
		/// Sets the application's shared parameter file to inputSharedParamPath and reports the
		/// previous file's path through the out parameter so the caller can restore it. On an
		/// exception it shows a dialog and returns false, still reporting any previous path it
		/// read.
		/// </summary>
		public bool UpdateSharedParamFile(string inputSharedParamPath, out string userSharedParamPath)
		{
			string previousUserPath = null;
			try
			{
				//save shared parameter file path of current user...
				var userSharedParam = application.OpenSharedParameterFile();
				// With no file currently set, the previous path stays null, and restoring passes
				// null back as the filename.
				if (userSharedParam is not null)
				{
					previousUserPath = userSharedParam.Filename;
				}

				// swap to new file
				application.SharedParametersFilename = inputSharedParamPath;
				userSharedParamPath = previousUserPath;
				return true; //this did not break
			}
			catch (Exception e)
			{
				UIUtil.ShowRevitDialogExceptionError(e);
				userSharedParamPath = previousUserPath;
				return false; //you're a failure
			}
		}

        /// <summary>
        /// Builds a category set from the document's categories and binds the definition as an
        /// instance or type parameter. The result is false when the definition already has a
        /// binding, because Insert does not replace an existing one.
        /// </summary>
        public bool CreateParameterBinding(Definition def, IList<BuiltInCategory> categories, bool isInstance,
            BuiltInParameterGroup group = BuiltInParameterGroup.INVALID)
        {
            var cat = doc.Settings.Categories;
            var catSet = new CategorySet();
            foreach (var cate in categories)
            {
                catSet.Insert(cat[cate]);
            }

            Binding binding;
            if (isInstance)
            {
                binding = new InstanceBinding(catSet);
            }
            else
            {
                binding = new TypeBinding(catSet);
            }

            var map = doc.ParameterBindings.Insert(def, binding, group);
            return map;
        }

        public void AddSharedParametersToFamily(FamilyManager famMan, string groupName, IEnumerable<string> paramsToAdd)
        {
            // One transaction covers all parameters. A parameter that throws only shows a dialog,
            // and the others are still committed.
            using (var tx = new Transaction(doc))
            {
                tx.Start("Add Shared Parameters");
                foreach (var param in paramsToAdd)
                    try
                    {
                        var definition = GetExternalDefinition(param, groupName);
                        // A name missing from the group gives a null definition and is skipped
                        // without a message. Found ones are added as instance parameters in the
                        // definition's own parameter group.
                        if (definition != null)
                            famMan.AddParameter(definition, definition.ParameterGroup, true);
                    }
                    catch
                    {
                        UIUtil.ShowRevitDialogMessage("Error - Loading Shared Parameter",
                            "Cannot load the " + param + " shared parameter. Verify shared parameter's path.");
                    }

                tx.Commit();
            }
        }

        public ExternalDefinition GetExternalDefinition(string param, string groupName)
        {
            // Gives null if the file path does not exist, the group is missing, or the named
            // definition is not external.
            if (File.Exists(application.SharedParametersFilename))
                if (application.OpenSharedParameterFile().Groups[groupName]?.Definitions[param] is ExternalDefinition def)
                    return def;
            return null;
        }

        public ExternalDefinition GetExternalDefinitionFromCurrentSharedParamFileByGuid(Guid guid)
        {
            return GetExternalDefinitionFromCurrentSharedParamFileByGuid(guid.ToString());
        }

        public ExternalDefinition GetExternalDefinitionFromCurrentSharedParamFileByGuid(string guidString)
        {
            // Compares against Guid.ToString, which is lowercase with hyphens, so an uppercase or
            // brace-wrapped string does not match and null is returned.
            var param = GetAllSharedParameters().FirstOrDefault(p => p.GUID.ToString().Equals(guidString));
            return param;
        }

        /// <summary>
        /// Defaults bind the parameter hidden from users and as an instance parameter, to every
        /// listed category at once.
        /// </summary>
        public void AddSharedParameterToProject(ExternalDefinition extDef, IList<BuiltInCategory> categoriesToAddTo,
            bool userVisible = false, bool instance = true)
        {
            using (var tx = new Transaction(doc))
            {
                var bm = new SharedParameterBindingManager
                { Definition = extDef, UserVisible = userVisible, Instance = instance };
                foreach (var cat in categoriesToAddTo) bm.AddCategory(cat);

                // A transaction is started only when the document is not already modifiable, so a
                // caller's open transaction is used as is.
                if (!doc.IsModifiable) tx.Start("Add Shared Parameters");
                bm.AddOrUpdateBindings(doc);
                // Inside a caller's transaction nothing is committed here, so the document is
                // regenerated to apply the new bindings before returning.
                if (!tx.HasStarted())
                    doc.Regenerate();
                if (tx.HasStarted())
                    tx.Commit();
            }
		}
	}
}
