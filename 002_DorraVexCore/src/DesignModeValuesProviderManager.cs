/*
 * Registers the design-mode value providers on top of the base initialization, one pair per
 * provider: a lookup key and an assembly-qualified type name in the .NET "Namespace.Type,
 * Assembly" form. In every entry here the key equals the type's simple name. The namespace and the
 * assembly vary independently across the core, UI and mobile assemblies, so each part has to be
 * checked on its own when an entry is added or moved.
 */
namespace DorraVex.Core
{
	/// <summary>
	/// Specializes the data provider manager for DesignModeValuesProvider items; its only behavior
	/// is the list of registrations below.
	/// </summary>
	public class DesignModeValuesProviderManager : DataProviderManager<DesignModeValuesProvider>
	{
		protected override void InitializeAllItemCollection(IManagerItemCollection<IManagerItem> items)
		{
			// The base initialization runs first, so these registrations are made after whatever
			// the base sets up in the collection.
			base.InitializeAllItemCollection(items);
			// The first two entries use the root DorraVex.Core namespace of the DorraVex.Core
			// assembly.
			Add("EnumDesignModeValuesProvider", "DorraVex.Core.EnumDesignModeValuesProvider, DorraVex.Core");
			Add("DataValueTypeManagerInstanceValuesProvider", "DorraVex.Core.DataValueTypeManagerInstanceValuesProvider, DorraVex.Core");
			// The next four keys resolve to DorraVex.Core.Entities types, still inside the
			// DorraVex.Core assembly.
			Add("EntitySchemaManagerExceptedUIdValuesProvider", "DorraVex.Core.Entities.EntitySchemaManagerExceptedUIdValuesProvider, DorraVex.Core");
			Add("PackageUIdValuesProvider", "DorraVex.Core.Entities.PackageUIdValuesProvider, DorraVex.Core");
			Add("EntitySchemaManagerNameValuesProvider", "DorraVex.Core.Entities.EntitySchemaManagerNameValuesProvider, DorraVex.Core");
			Add("EntitySchemaManagerUIdValuesProvider", "DorraVex.Core.Entities.EntitySchemaManagerUIdValuesProvider, DorraVex.Core");
			// This entry and the next point at the DorraVex.UI.Common assembly, not DorraVex.Core.
			Add("ProcessSchemaParentSchemaProvider", "DorraVex.UI.WebControls.ProcessSchemaParentSchemaProvider, DorraVex.UI.Common");
			Add("ProcessSchemaManagerUIdValuesProvider", "DorraVex.UI.WebControls.ProcessSchemaManagerUIdValuesProvider, DorraVex.UI.Common");
			// This type is taken from DorraVex.UI.Common.AspNetFramework, so that assembly has to
			// be loadable wherever this key is used.
			Add("ClientUnitSchemaManagerExceptedUIdValuesProvider", "DorraVex.UI.WebControls.ClientUnitSchemaManagerExceptedUIdValuesProvider, DorraVex.UI.Common.AspNetFramework");
			// This entry and the eight after it are all DorraVex.Core.Entities types in the
			// DorraVex.Core assembly.
			Add("EntitySchemaIndexColumnsProvider", "DorraVex.Core.Entities.EntitySchemaIndexColumnsProvider, DorraVex.Core");
			Add("EntitySchemaPrimaryColumnProvider", "DorraVex.Core.Entities.EntitySchemaPrimaryColumnProvider, DorraVex.Core");
			Add("EntitySchemaPrimaryDisplayColumnProvider", "DorraVex.Core.Entities.EntitySchemaPrimaryDisplayColumnProvider, DorraVex.Core");
			Add("EntitySchemaPrimaryImageColumnProvider", "DorraVex.Core.Entities.EntitySchemaPrimaryImageColumnProvider, DorraVex.Core");
			Add("EntitySchemaPrimaryOrderColumnProvider", "DorraVex.Core.Entities.EntitySchemaPrimaryOrderColumnProvider, DorraVex.Core");
			Add("EntitySchemaHierarchyColumnProvider", "DorraVex.Core.Entities.EntitySchemaHierarchyColumnProvider, DorraVex.Core");
			Add("EntitySchemaDateTimeColumnProvider", "DorraVex.Core.Entities.EntitySchemaDateTimeColumnProvider, DorraVex.Core");
			Add("EntitySchemaLookupColumnProvider", "DorraVex.Core.Entities.EntitySchemaLookupColumnProvider, DorraVex.Core");
			Add("EntitySchemaColumnNameQueryProvider", "DorraVex.Core.Entities.EntitySchemaColumnNameQueryProvider, DorraVex.Core");
			// These two entries come from the DorraVex.Core.Process namespace, again in the
			// DorraVex.Core assembly.
			Add("ProcessUserTaskSchemaManagerExceptedUIdValuesProvider", "DorraVex.Core.Process.ProcessUserTaskSchemaManagerExceptedUIdValuesProvider, DorraVex.Core");
			Add("ProcessSchemaManagerExceptedUIdValuesProvider", "DorraVex.Core.Process.ProcessSchemaManagerExceptedUIdValuesProvider, DorraVex.Core");
			// Entries from here point at the DorraVex.UI.WebControls assembly. A few later ones
			// use DorraVex.UI.Common or DorraVex.Mobile instead.
			Add("PageSchemaManagerExceptedUIdValuesProvider", "DorraVex.UI.WebControls.PageSchemaManagerExceptedUIdValuesProvider, DorraVex.UI.WebControls");
			Add("PageSchemaControlProvider", "DorraVex.UI.WebControls.PageSchemaControlProvider, DorraVex.UI.WebControls");
			Add("PageSchemaControlExceptNameProvider", "DorraVex.UI.WebControls.PageSchemaControlExceptNameProvider, DorraVex.UI.WebControls");
			Add("ImageListSchemaManagerUIdValuesProvider", "DorraVex.UI.WebControls.ImageListSchemaManagerUIdValuesProvider, DorraVex.UI.WebControls");
			Add("ImageListSchemaManagerNameValuesProvider", "DorraVex.UI.WebControls.ImageListSchemaManagerNameValuesProvider, DorraVex.UI.WebControls");
			Add("ImageListSchemaManagerExceptedUIdValuesProvider", "DorraVex.UI.WebControls.ImageListSchemaManagerExceptedUIdValuesProvider, DorraVex.UI.WebControls");
			Add("ImageListSchemaItemProvider", "DorraVex.UI.WebControls.ImageListSchemaItemProvider, DorraVex.UI.WebControls");
			Add("ProcessSchemaUserTaskImageListSchemaItemProvider", "DorraVex.UI.WebControls.ProcessSchemaUserTaskImageListSchemaItemProvider, DorraVex.UI.WebControls");
			Add("SchemaEventsProcessSchemaProvider", "DorraVex.UI.WebControls.SchemaEventsProcessSchemaProvider, DorraVex.UI.WebControls");
			Add("DataSourceStructureColumnNamesProvider", "DorraVex.UI.WebControls.DataSourceStructureColumnNamesProvider, DorraVex.UI.WebControls");
			Add("ControlImageProvider", "DorraVex.UI.WebControls.ControlImageProvider, DorraVex.UI.WebControls");
			// The namespace here is DorraVex.UI.WebControls but the assembly is
			// DorraVex.UI.Common, so the namespace alone does not tell which assembly must be
			// loadable.
			Add("ControlEntitySchemaColumnDefProvider", "DorraVex.UI.WebControls.ControlEntitySchemaColumnDefProvider, DorraVex.UI.Common");
			// This entry resolves from the DorraVex.Core assembly, unlike the UI entries around
			// it.
			Add("ProcessSchemaParameterValueProvider", "DorraVex.Core.Process.ProcessSchemaParameterValueProvider, DorraVex.Core");
			// Like the column definition provider above, this type is in the WebControls namespace
			// but the DorraVex.UI.Common assembly.
			Add("LocalizableStringProvider", "DorraVex.UI.WebControls.LocalizableStringProvider, DorraVex.UI.Common");
			// These four entries return to DorraVex.Core, using its root namespace.
			Add("PageSchemaParametersDataValueTypeManagerInstanceValuesProvider", "DorraVex.Core.PageSchemaParametersDataValueTypeManagerInstanceValuesProvider, DorraVex.Core");
			Add("ProcessSchemaParametersDataValueTypeManagerInstanceValuesProvider", "DorraVex.Core.ProcessSchemaParametersDataValueTypeManagerInstanceValuesProvider, DorraVex.Core");
			Add("DataValueTypeProvider", "DorraVex.Core.DataValueTypeProvider, DorraVex.Core");
			Add("ValueListSchemaManagerUIdValuesProvider", "DorraVex.Core.ValueListSchemaManagerUIdValuesProvider, DorraVex.Core");
			// This is the only entry taken from the DorraVex.Mobile assembly, so resolving this
			// key needs that assembly available.
			Add("MobileSchemaColumnsProvider", "DorraVex.Mobile.MobileSchemaColumnsProvider, DorraVex.Mobile");
			Add("SourceCodeSchemaProvider", "DorraVex.UI.WebControls.SourceCodeSchemaProvider, DorraVex.UI.WebControls");
			// Shares the DorraVex.UI.Common.AspNetFramework assembly with the client unit
			// excepted-UId entry, so both keys depend on that assembly being loadable.
			Add("ClientUnitSchemaProvider", "DorraVex.UI.WebControls.ClientUnitSchemaProvider, DorraVex.UI.Common.AspNetFramework");
		}
	}
}
