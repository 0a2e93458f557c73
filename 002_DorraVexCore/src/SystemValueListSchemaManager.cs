/*
 * Supplies a fixed set of core value-list schemas and builds their instances by reflection.
 * InitializeItems registers the built-in schemas. The two InitializeSchema variants create each
 * instance from the item's type name, bind it to the core resource storage and initialize its
 * localizable values and primary info. The safe variant returns null where the other throws.
 */
namespace DorraVex.Core
{
	using System;
	using System.Reflection;
	using System.Globalization;
	using DorraVex.Common;

	#region Class: SystemValueListSchemaManager

	/// <summary>
	/// Represents the value list schema manager.
	/// </summary>
	public class SystemValueListSchemaManager : ValueListSchemaManager
	{

		#region Constructors: Public

		public SystemValueListSchemaManager() {
			Namespace = "DorraVex.Core.Configuration";
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Initializes new instance of <see cref="ValueListSchema"/> class.
		/// </summary>
		/// <param name="item">Schema Manager Item</param>
		/// <returns>Instance of <see cref="ValueListSchema"/> class.</returns>
		protected override ValueListSchema InitializeInstance(ISchemaManagerItem<ValueListSchema> item) {
			// Stores the created instance on the item as well as returning it.
			item.Instance = InitializeSchema(item, item.Assembly) as ValueListSchema;
			return item.Instance;
		}

		/// <summary>
		/// Initializes the managers items.
		/// </summary>
		protected override bool InitializeItems() {
			// With the synchronization feature on, a repeated call returns early without
			// re-registering, and Clear resets the flag so the next call registers again. Without
			// the feature, every call runs the AddCoreSchema calls again.
			if (GlobalAppSettings.FeatureOptimizeManagersSynchronization && IsItemsInitialized) {
				return true;
			}
			// All seven schemas share the same third argument.
			AddCoreSchema(new Guid("{CBBD239E-452B-430C-957C-B07C7AD73BD0}"), "EntitySchemaRecordRightLevel",
				new Guid("ffd66d1f-f7a2-4812-88bf-7df6ddb90753"));
			AddCoreSchema(new Guid("{E73BF101-8840-4D5A-BCC0-9C7A93C36DA5}"), "EntitySchemaRecordRightOperation",
				new Guid("ffd66d1f-f7a2-4812-88bf-7df6ddb90753"));
			AddCoreSchema(new Guid("{fbf0632a-b7f3-43e7-b27d-682bbe8b93d7}"), "SysLicType",
				new Guid("ffd66d1f-f7a2-4812-88bf-7df6ddb90753"));
			AddCoreSchema(new Guid("{79F29B29-707C-46D9-9BAA-BC66D412A11F}"), "DBEngineType",
				new Guid("ffd66d1f-f7a2-4812-88bf-7df6ddb90753"));
			AddCoreSchema(new Guid("{62BCB208-2504-4935-BC86-5852B9E316DA}"), "SysPackageSqlScriptInstallType",
				new Guid("ffd66d1f-f7a2-4812-88bf-7df6ddb90753"));
			AddCoreSchema(new Guid("{0bc13ff7-aec7-40c2-b2d4-8e07ddd03cf2}"), "EntitySchemaColumnRightLevel",
				new Guid("ffd66d1f-f7a2-4812-88bf-7df6ddb90753"));
			AddCoreSchema(new Guid("{460C42CE-7D90-4EAD-B041-1C6245DCFFC4}"), "SysEntitySchemaReferenceUsageType",
				new Guid("ffd66d1f-f7a2-4812-88bf-7df6ddb90753"));
			return true;
		}

		/// <summary>
		/// The type is created through a constructor taking this manager, with case-insensitive
		/// name lookup. A null result raises NullOrEmptyException carrying the type name.
		/// </summary>
		public override IManagerItemInstance InitializeSchema(ISchemaManagerItem schemaManagerItem, Assembly assembly) {
			string typeName = schemaManagerItem.TypeName;
			ValueListSchema schema = (ValueListSchema)assembly.CreateInstance(typeName, true, BindingFlags.CreateInstance,
				null, new object[] { this }, CultureInfo.InvariantCulture, null);
			if (schema == null) {
				string error = (string)new LocalizableString("DorraVex.Core", "SchemaManager.Exception.SchemaInstanceIsNull");
				throw new NullOrEmptyException(error, typeName);
			}
			// Core schemas always take their captions from the "DorraVex.Core" resource storage.
			schema.ResourceManager = GeneralResourceStorage.GetManager("DorraVex.Core");
			schema.IsCoreSchema = true;
			// The resource key is the type name after the last dot, e.g.
			// "DorraVex.Core.SysLicType" gives "SysLicType". A name with no dot gives index -1, so
			// the whole name is used.
			int indexStart = typeName.LastIndexOf('.');
			string key = typeName.Substring(indexStart + 1);
			schema.InitializeLocalizableValues("DorraVex.Core", key);
			schema.InitializePrimaryInfo();
			schema.ManagerItem = schemaManagerItem;
			return schema;
		}

		/// <summary>
		/// Follows the same steps as InitializeSchema, but a type the assembly cannot create yields
		/// null instead of an exception.
		/// </summary>
		public override IManagerItemInstance InitializeSafeSchema(ISchemaManagerItem schemaManagerItem, Assembly assembly) {
			string typeName = schemaManagerItem.TypeName;
			ValueListSchema schema = (ValueListSchema)assembly.CreateInstance(typeName, true, BindingFlags.CreateInstance,
				null, new object[] { this }, CultureInfo.InvariantCulture, null);
			if (schema == null) {
				return null;
			}
			schema.ResourceManager = GeneralResourceStorage.GetManager("DorraVex.Core");
			schema.IsCoreSchema = true;
			int indexStart = typeName.LastIndexOf('.');
			string key = typeName.Substring(indexStart + 1);
			schema.InitializeLocalizableValues("DorraVex.Core", key);
			schema.InitializePrimaryInfo();
			schema.ManagerItem = schemaManagerItem;
			return schema;
		}

		/// <summary>
		/// The flag is reset only under the feature, which keeps Clear paired with the early return
		/// in InitializeItems.
		/// </summary>
		public override void Clear() {
			base.Clear();
			if (GlobalAppSettings.FeatureOptimizeManagersSynchronization) {
				IsItemsInitialized = false;
			}
		}

		#endregion
	}

	#endregion

}
