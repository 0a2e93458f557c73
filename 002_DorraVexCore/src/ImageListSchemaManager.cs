/*
 * Schema manager for image list schemas. It creates bare ImageListSchema instances bound to
 * itself, gives the code generator its namespace, and uses DorraVex.Core as the resource manager
 * for captions.
 */
namespace DorraVex.Core
{
	using DorraVex.Common;
	using DorraVex.Core.CodeGeneration;
	using DorraVex.Core.Configuration;

	/// <exclude/>
	public class ImageListSchemaManager : SchemaManager<ImageListSchema>
	{
		#region Constructors: Public

		public ImageListSchemaManager() {
			// GetGenerator hands this namespace to ImageListSchemaGenerator.
			Namespace = "DorraVex.Core";
		}
		#endregion

		#region Properties: Protected
		protected override string ItemTypeName {
			get {
				return "ImageListSchema";
			}
		}

		#endregion

		#region Properties: Public
		public override string ItemCaption {
			get {
				return new LocalizableString("DorraVex.Core", "ImageListSchemaManager.ItemCaption");
			}
		}

		public override string ResourceManagerName {
			get {
				return "DorraVex.Core";
			}
		}
		#endregion

		#region Methods: Protected
		protected override ImageListSchema InitializeDefSchema() {
			return new ImageListSchema(this);
		}
		#endregion

		#region Methods: Public

		public override SchemaCodeGenerator<ImageListSchema> GetGenerator(UserConnection userConnection) {
			return new ImageListSchemaGenerator(userConnection, Namespace);
		}

		public override void Initialize(SchemaManagerProvider provider, SchemaManagerProviderConfigurationElement
			configuration) {
			base.Initialize(provider, configuration);
			// Only when the feature setting is on does ClearItems run on every workspace assembly
			// change.
			if (GlobalAppSettings.FeatureReinitializeManagersOnWorkspaceAssemblyChanged) {
				Workspace.WorkspaceAssemblyChanged += ClearItems;
			}
		}

		public bool GenerateItemSource(ImageListSchema schema, UserConnection userConnection) {
			// Exposes the base GenerateItemSource publicly without changes.
			return base.GenerateItemSource(schema, userConnection);
		}

		#endregion
	}
}
