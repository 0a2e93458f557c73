using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using DorraVex.Common;
using DorraVex.Core.Configuration;
using DorraVex.Core.DB;
using DorraVex.Core.Entities;
using DorraVex.Core.Factories;
using DorraVex.Core.Packages;
using DorraVex.Core.Process;

namespace DorraVex.Core
{
	#region Class: SchemaManager<TSchemaManagerSchema>

	public abstract partial class SchemaManager<TSchemaManagerSchema> : Manager<ISchemaManagerItem<TSchemaManagerSchema>,
				TSchemaManagerSchema>, ISchemaManager, ISourceCodeSchemaManager
			where TSchemaManagerSchema : Schema, ISchemaManagerSchema<TSchemaManagerSchema>, IManagerItemInstance, ICloneable
	{

		#region Methods: Private

		private void SubscribeForEvents(
				SchemaManagerItemCollection<TSchemaManagerSchema> managerItemCollection) {
			managerItemCollection.ItemAdded += DoItemAdded;
			managerItemCollection.ItemAdding += DoItemAdding;
			managerItemCollection.ItemRemoved += DoItemRemoved;
			managerItemCollection.ItemRemoving += DoItemRemoving;
		}

		private void UnsubscribeFromEvents(
				SchemaManagerItemCollection<TSchemaManagerSchema> managerItemCollection) {
			managerItemCollection.ItemAdded -= DoItemAdded;
			managerItemCollection.ItemAdding -= DoItemAdding;
			managerItemCollection.ItemRemoved -= DoItemRemoved;
			managerItemCollection.ItemRemoving -= DoItemRemoving;
		}

		/// <summary>
		/// Adds new record in the SysPackageDependency table with carried parameters, if it is not exist.
		/// </summary>
		/// <param name="userConnection">Database connection.</param>
		/// <param name="packageUId">SysPackage UId.</param>
		/// <param name="packageDependOnSchemaUId">SysSchema UId.</param>
		private void SetPackageDependency(UserConnection userConnection, Guid packageUId,
				Guid packageDependOnSchemaUId) {
			Select selectQuery = InitializePackageDependencyByUIdAndSchemaUIdSelect();
			QueryParameterCollection parameters = selectQuery.Parameters;
			parameters.GetByName(PackageUIdParameterName).Value = packageUId;
			parameters.GetByName(SchemaUIdParameterName).Value = packageDependOnSchemaUId;
			parameters.GetByName(WorkspaceIdParameterName).Value = userConnection.Workspace.Id;
			// A dependency already recorded for this package and the schema's package within the
			// workspace is not added a second time.
			if (selectQuery.ExecuteScalar<int>() != 0) {
				return;
			}
			Guid dependenceOnPackageId = WorkspaceUtilities.GetPackageIdByUId(packageUId, userConnection);
			Guid packageId = GetPackageIdBySchemaUId(packageDependOnSchemaUId, userConnection);
			// A package is never made dependent on itself, which happens when the schema lives in
			// the same package.
			if (dependenceOnPackageId == packageId) {
				return;
			}
			SysPackageDependency sysPackageDependency =
					new SysPackageDependency(userConnection);
			sysPackageDependency.SetDefColumnValues();
			sysPackageDependency.Id = Guid.NewGuid();
			sysPackageDependency.SysPackageId = dependenceOnPackageId;
			sysPackageDependency.DependOnPackageId = packageId;
			// The row is written only after both checks pass. Its Id is generated here, and
			// SetDefColumnValues fills the other columns before the two package ids are set.
			sysPackageDependency.Save(true, true);
		}

		/// <summary>
		/// The same collection instance is stored under every culture name, so each culture maps to
		/// identical values. Editing one entry changes all of them.
		/// </summary>
		private Dictionary<string, LocalizableValueCollection> GetSchemaResourcesForSaveInSessionData(TSchemaManagerSchema designItem)  {
			var localizableValues = new LocalizableValueCollection();
			designItem.InitializeLocalizableValues(designItem.GetResourceManagerName());
			designItem.GetLocalizableValues(localizableValues);
			var sessionData = new Dictionary<string, LocalizableValueCollection>();
			var allCulturesInfo = GetAllCulturesInfo(SystemUserConnectionInject);
			foreach (CultureInfo cultureInfo in allCulturesInfo) {
				sessionData[cultureInfo.Name] = localizableValues;
			}
			return sessionData;
		}

		private string GetSchemaResourceSource(string cultureName, LocalizableValueCollection resources) {
			using (var stream = new MemoryStream()) {
				var package = new ResourcePackage(resources, new CultureInfo(cultureName), false);
				using (var resWriter = new XmlResourceWriter(stream, Encoding.UTF8)) {
					var serializer = new XmlSerializer(typeof(ResourcePackage));
					resWriter.Formatting = Formatting.None;
					serializer.Serialize(resWriter, package);
					// The stream must be rewound after serialization, or ReadToEnd would start at
					// the end and return an empty string. Reading happens before the writer is
					// disposed.
					stream.Position = 0;
					using (var reader = new StreamReader(stream)) {
						return reader.ReadToEnd();
					}
				}
			}
		}

		/// <summary>
		/// Produces a JSON collection named "Resources", with one object per culture holding
		/// "Culture" and "Source". Source is the XML-serialized resource package for that culture.
		/// </summary>
		private string GetSerializedSchemaResource(TSchemaManagerSchema designedItem) {
			var sessionData = GetSchemaResourcesForSaveInSessionData(designedItem);
			var writeSettings = new JsonDataWriterSettings {
				WriteDefValues = true,
				Encoding = Encoding.UTF8,
				Formatting = Newtonsoft.Json.Formatting.None
			};
			using (var targetStream = new StringWriter()) {
				using (var writer = new JsonDataWriter(writeSettings, targetStream)) {
					writer.WriteStartCollection("Resources");
					foreach(var resource in sessionData) {
						writer.WriteStartObject();
						var cultureName = resource.Key;
						writer.WriteValue("Culture", resource.Key, string.Empty);
						var source = GetSchemaResourceSource(cultureName, resource.Value);
						writer.WriteValue("Source", source, string.Empty);
						writer.WriteFinishObject();
					}
					writer.WriteFinishCollection();
				} 

				return targetStream.ToString();
			}
		}

		private void AddSchemaExtendParentItem(JsonDataDifferencePackage package, bool extendParent) {
			package.Differences.Add(new JsonDataDifferenceItem(JsonDataDifferenceOperation.Set,
				"MetaData.Schema.B7", GeneratorUtilities.GenerateValue(extendParent)));
		}

		private void SaveSchemaMetaData(TSchemaManagerSchema schema, SysSchema sysSchema, UserConnection userConnection,
				bool isNew) {
			// Metadata is saved first because the difference package needs the resource source it
			// returns.
			string resourceSource = SaveMetaData(schema, sysSchema, userConnection);
			SaveMetaDataDifferencePackage(schema, sysSchema, resourceSource, userConnection, isNew);
		}

		/// <summary>
		/// Returns extended with base item chain.
		/// </summary>
		/// <param name="baseItemUId">Base item uid.</param>
		/// <returns>Extended with base item chain.</returns>
		private IList<ISchemaManagerItem<TSchemaManagerSchema>> GetOrderedExtendItems(Guid baseItemUId) {
			// Only direct extenders of the given UId are returned, sorted ascending by package
			// position, so the last element is the top of the extension chain.
			return AllItems.Where(s => s.ExtendParent && (s.ParentUId == baseItemUId)).OrderBy(s => s.PackagePosition).ToArray();
		}

		/// <summary>
		/// Backpropagates real uids for items in hierarchy.
		/// </summary>
		/// <param name="notExtendItems">Not extend items.</param>
		private void ActualizeNotExtendItemsRealParentUIds(IList<ISchemaManagerItem<TSchemaManagerSchema>> notExtendItems) {
			foreach (ISchemaManagerItem<TSchemaManagerSchema> notExtendItem in notExtendItems) {
				var orderedExtendItems = GetOrderedExtendItems(notExtendItem.ParentUId);
				notExtendItem.RealParentItemUId =
					orderedExtendItems.Any() ? orderedExtendItems.Last().RealUId : notExtendItem.ParentUId;
			}
		}

		/// <summary>
		/// Backpropagates real uids for extended with base item chain.
		/// </summary>
		/// <param name="baseItem">Base item.</param>
		private void ActualizeExtendItemRealParentUIds(ISchemaManagerItem<TSchemaManagerSchema> baseItem) {
			var orderedExtendItems = GetOrderedExtendItems(baseItem.RealUId);
			if (orderedExtendItems.Count > 0) {
				// Walks backwards and stops before index 0; the first extender is linked to the
				// base item separately below.
				for (int index = orderedExtendItems.Count - 1; index > 0; index--) {
					orderedExtendItems[index].RealParentItemUId = orderedExtendItems[index - 1].RealUId;
				}
				orderedExtendItems[0].RealParentItemUId = baseItem.RealUId;
			}
		}

		/// <summary>
		/// Returns extended last item in extend chain.
		/// </summary>
		/// <param name="baseItem">Base item.</param>
		/// <param name="extendItems">Extend items.</param>
		/// <returns></returns>
		private ISchemaManagerItem<TSchemaManagerSchema> GetLastExtendParentItem(
			ISchemaManagerItem<TSchemaManagerSchema> baseItem,
			IList<ISchemaManagerItem<TSchemaManagerSchema>> extendItems) {
			extendItems.Remove(baseItem);
			var orderedExtendItems = GetOrderedExtendItems(baseItem.RealUId);
			if (orderedExtendItems.Any()) {
				// Only the last extender by package position is followed; lower-positioned
				// extenders of the same item are not descended into.
				var extendItem = orderedExtendItems[orderedExtendItems.Count - 1];
				baseItem = GetLastExtendParentItem(extendItem, extendItems);
			}
			return baseItem;
		}

		/// <summary>
		/// Check schema exists in workspace similarly with same name.
		/// </summary>
		/// <param name="userConnection">Database connection.</param>
		/// <param name="schemaName">Schema name.</param>
		/// <param name="schemaUId">Schema UId.</param>
		/// <param name="packageUid">Package UId.</param>
		/// <returns>returns true if schema exists in workspace similarly with same name and uid.</returns>
		private bool SchemaWithSameNameAndPackageUidExistsInWorkspace(UserConnection userConnection, string schemaName,
				Guid schemaUId, Guid packageUid) {
			// Empty names or empty UIds short-circuit to false without querying the workspace.
			if (string.IsNullOrEmpty(schemaName) || schemaUId.IsEmpty() || packageUid.IsEmpty()) return false;
			return userConnection.Workspace.GetIsItemWithSameNameExistInPackage(schemaName, schemaUId, packageUid);
		}

		/// <summary>
		/// Deletes property of schema from Db and saves extra properties.
		/// </summary>
		/// <param name="item">Schema manager item.</param>
		/// <param name="sysSchemaId">SysSchemaId.</param>
		private void UpdatePropertyInDb(ISchemaManagerItem<TSchemaManagerSchema> item, Guid sysSchemaId) {
			// All properties of the schema are deleted before the extra properties are written
			// again, so the table ends up holding only what SaveExtraProperties saves.
			Delete deletePropertiesQuery = InitializeSchemaPropertiesDelete();
			deletePropertiesQuery.Parameters.GetByName(SchemaIdParameterName).Value = sysSchemaId;
			deletePropertiesQuery.Execute();
			SaveExtraProperties(item, sysSchemaId);
		}

		/// <summary>
		/// Updates value of the IsChanged with true for the row which values of the SchemaId and
		/// SysPackageId are that given.
		/// </summary>
		/// <param name="packageId">Ids of schema packages.</param>
		/// <param name="schemaId">Schema id.</param>
		private void SetPackageResourceChecksumChanged(Guid packageId, Guid schemaId) {
			new Update(SystemUserConnectionInject, PackageResourceChecksumsSchemaName)
				.Set("IsChanged", Column.Parameter(true))
				.Where("SysPackageId").IsEqual(Column.Parameter(packageId))
				.And("SysSchemaId").IsEqual(Column.Parameter(schemaId))
				.Execute();
		}

		/// <summary>
		/// Gets new schema resource manager if schema is not user code schema
		/// otherwise gets user code manager. Initialize it.
		/// </summary>
		/// <param name="schemaManagerItemSchema">Schema instance.</param>
		private void InitializeSchemaResourceManager(TSchemaManagerSchema schemaManagerItemSchema) {
			IResourceStorage resourceStorage = Workspace.ResourceStorage;
			if (resourceStorage == null) {
				return;
			}
			// The storage key is the UId in "N" format, which is 32 hex digits with no hyphens. It
			// must match the key used when the manager was registered.
			IResourceManager manager = resourceStorage.GetManager(schemaManagerItemSchema.UId.ToString("N"));
			var schemaResourceManager = manager as SchemaResourceManager;
			// Resource sets are initialized only for SchemaResourceManager instances. Other
			// managers are used as returned, but localizable values are still loaded and the
			// resources released for all of them.
			if (schemaResourceManager != null) {
				string schemaName = schemaManagerItemSchema.Name;
				schemaResourceManager.InitializeResourceSets(schemaName);
			}
			LoadLocalizableValues(schemaManagerItemSchema);
			// Resources are released after the localizable values are copied into the schema, so
			// the manager does not keep them loaded.
			manager.ReleaseAllResources();
		}

		/// <summary>
		/// Reinitialize schema resource manager if schema is not code schema
		/// otherwise reinitialize user code manager with resources from all ids in carried info.
		/// </summary>
		/// <param name="schemaUId">Uid of schema.</param>
		/// <param name="schemaInfo">Info about schema.</param>
		/// <returns>Schema resource manager with localizable resources.</returns>
		private ResourceManager ReInitializeSchemaResourceManager(Guid schemaUId, HierarchySchemaInfo schemaInfo) {
			// Guid.Empty is passed as the package id for the overload that does not restrict to a
			// package.
			return ReInitializeSchemaResourceManager(schemaUId, schemaInfo, Guid.Empty);
		}

		/// <summary>
		/// Reinitialize schema resource manager if schema is not code schema
		/// otherwise reinitialize user code manager with resources from all ids in carried info in the
		/// carried package with the highest priority.
		/// </summary>
		/// <param name="schemaUId">Uid of schema.</param>
		/// <param name="schemaInfo">Info about schema.</param>
		/// <param name="sysPackageId">SysPackage id.</param>
		/// <returns>Schema resource manager with localizable resources.</returns>
		private ResourceManager ReInitializeSchemaResourceManager(Guid schemaUId, HierarchySchemaInfo schemaInfo, Guid sysPackageId) {
			IResourceStorage resourceStorage = Workspace.ResourceStorage;
			if (resourceStorage == null) {
				return null;
			}
			// The direct cast throws if storage returns a different manager type for this key,
			// unlike the "as" cast in InitializeSchemaResourceManager.
			var manager = (SchemaResourceManager)resourceStorage.GetManager(schemaUId.ToString("N"));
			IEnumerable<Guid> schemaIds = schemaInfo.Ids;
			manager.ReInitializeDesignResourceSets(schemaIds, sysPackageId);
			return manager;
		}

		/// <summary>
		/// Returns delete query for localizable value table.
		/// </summary>
		/// <param name="schemaResourceConnectionName">Localizable value table name.</param>
		/// <returns>Delete query instance.</returns>
		private Delete GetSchemaResourceConnectionDelete(string schemaResourceConnectionName) {
			var schemaIdParameter = new QueryParameter(SchemaIdParameterName, null, GuidTypeName);
			SystemUserConnection userConnection = SystemUserConnectionInject;
			Query extendParentQuery = new Select(userConnection)
				.Column("ParentId")
				.From("SysSchema")
				.Where(SysSchemaIdParameterName).IsEqual(schemaIdParameter)
				.And(SysSchemaExtendParentParameterName).IsEqual(Column.Parameter(true));
			Query schemaPackageQuery = new Select(userConnection)
				.Column("SysPackageId")
				.From("SysSchema")
				.Where(SysSchemaIdParameterName).IsEqual(schemaIdParameter);
			// Removes this schema's own rows, plus rows that belong to the schema it extends when
			// those rows are in this schema's package. The OR sits outside the block, so the
			// package filter applies only to the parent's rows. The subqueries share one parameter
			// object, so a single value drives all of them.
			Delete deleteQuery = (Delete)new Delete(userConnection)
				.From(schemaResourceConnectionName)
				.Where().OpenBlock("SysSchemaId").In(extendParentQuery)
					.And("SysPackageId").IsEqual(schemaPackageQuery).CloseBlock()
				.Or("SysSchemaId").IsEqual(schemaIdParameter);
			deleteQuery.InitializeParameters();
			return deleteQuery;
		}

		/// <summary>
		/// Initializes delete query for the SysLocalizableValue table for the SchemaId and SysPackageId parameters.
		/// </summary>
		/// <returns>Query instance.</returns>
		private Delete InitializePackageSchemaLocalizableValuesDelete() {
			var deleteQuery = ((Delete)new Delete(SystemUserConnectionInject).From(PackageResourcesSchemaName)
				.Where("SysSchemaId").IsEqual(new QueryParameter(SchemaIdParameterName, null, GuidTypeName))
				.And("SysPackageId").IsEqual(new QueryParameter(PackageIdParameterName, null, GuidTypeName)));
			deleteQuery.InitializeParameters();
			return deleteQuery;
		}

		/// <summary>
		/// Initializes delete query for the SysPackageResourceChecksum table for the SchemaId and SysPackageId parameters.
		/// </summary>
		/// <returns>Query instance.</returns>
		private Delete InitializePackageSchemaResourceChecksumDelete() {
			Delete deleteQueryForResourceChecksumTable = ((Delete)new Delete(SystemUserConnectionInject)
				.From(PackageResourceChecksumsSchemaName)
				.Where("SysSchemaId").IsEqual(new QueryParameter(SchemaIdParameterName, null, GuidTypeName))
				.And("SysPackageId").IsEqual(new QueryParameter(PackageIdParameterName, null, GuidTypeName)));
			deleteQueryForResourceChecksumTable.InitializeParameters();
			return deleteQueryForResourceChecksumTable;
		}
		/// <summary>
		/// Returns select operator for deleting all child upper level packages from current package.
		/// </summary>
		/// <returns>Select operator.</returns>
		private string InitializeChildSchemasSelectText() {
			SystemUserConnection systemUserConnection = SystemUserConnectionInject;
			var select = new Select(systemUserConnection)
				.Column(SysSchemaIdParameterName).As(SysSchemaIdParameterName)
				.Column(SysSchemaNameParameterName).As(SysSchemaNameParameterName)
				.Column("ParentId").As("ParentId")
				.Column("ModifiedOn").As("ModifiedOn")
				.From("SysSchema");
			// These parameters are registered for the hierarchical query that GetQuerySqlText
			// builds. Only the starting condition, set below, is bound to a schema id here.
			select.Parameters.Add(new QueryParameter("StartingUnitId", null));
			select.Parameters.Add(new QueryParameter("MaxDepth", null));
			select.InitializeParameters();
			var hierarchyOptions = new HierarchicalSelectOptions {
				PrimaryColumnName = SysSchemaIdParameterName,
				ParentColumnName = "ParentId",
				SelectType = HierarchicalSelectType.Children,
				IncludeLevelColumn = true
			};
			QueryCondition condition = hierarchyOptions.StartingPrimaryColumnCondition;
			condition.LeftExpression = new QueryColumnExpression(SysSchemaIdParameterName);
			condition.IsEqual(new QueryParameter(SchemaIdParameterName, null));
			// Returns SQL text rather than a query object, so callers must supply SchemaId and the
			// registered parameters when executing it.
			return systemUserConnection.DBEngine.GetQuerySqlText(select, hierarchyOptions);
		}
		/// <summary>
		/// Initializes delete query for the SysSchemaSource table for the SysSchemaId parameters.
		/// </summary>
		/// <returns>Query instance.</returns>
		private Delete CreateSchemaSourcesDelete() {
			var deleteQuery = (Delete)new Delete(SystemUserConnectionInject).From("SysSchemaSource")
				.Where("SysSchemaId").IsEqual(new QueryParameter(SchemaIdParameterName, null, GuidTypeName));
			if (GlobalAppSettings.FeatureUseODataV4BackRefProperties) {
				string specialBackPropSchemaNamePostfixExpression = "%BackReferences%";
				// When the OData V4 back-reference feature is enabled, sources whose schema name
				// contains "BackReferences" are excluded from the delete and survive.
				deleteQuery.And(SysSchemaNameParameterName).Not().IsLike(Column.Parameter(specialBackPropSchemaNamePostfixExpression));
			}
			deleteQuery.InitializeParameters();
			return deleteQuery;
		}
		/// <summary>
		/// Initializes delete query for the SysEntitySchemaReference table for the SysSchemaId and ReferenceSchemaId parameters.
		/// </summary>
		/// <returns>Query instance.</returns>
		private Delete InitializeEntitySchemaReferencesDelete() {
			var deleteQuery = (Delete)new Delete(SystemUserConnectionInject).From("SysEntitySchemaReference")
				.Where("SysSchemaId").IsEqual(new QueryParameter(SchemaIdParameterName, null, GuidTypeName))
				.Or("ReferenceSchemaId").IsEqual(new QueryParameter(ReferenceSchemaIdParameterName, null, GuidTypeName));
			deleteQuery.InitializeParameters();
			return deleteQuery;
		}
		/// <summary>
		/// Initializes delete query for the SysSchema table for the SysSchemaId parameters.
		/// </summary>
		/// <returns>Query instance.</returns>
		private Delete InitializeSchemaDelete() {
			var deleteQuery = (Delete)new Delete(SystemUserConnectionInject).From("SysSchema")
				.Where(SysSchemaIdParameterName).IsEqual(new QueryParameter(SchemaIdParameterName, null, GuidTypeName));
			deleteQuery.InitializeParameters();
			return deleteQuery;
		}
		private Select InitializeSchemaSourcesSelect() {
			var selectTableSources = (Select)new Select(SystemUserConnectionInject)
				.Column("SysSchemaSource", SysSchemaIdParameterName)
				.Column("SysSchemaSource", "Source")
				.From("SysSchemaSource")
				.InnerJoin("SysSchema").On("SysSchema", SysSchemaIdParameterName).IsEqual("SysSchemaSource", "SysSchemaId")
				.InnerJoin("SysPackage").On("SysPackage", SysSchemaIdParameterName).IsEqual("SysSchema", "SysPackageId")
				.Where("SysSchema", SysSchemaUIdParameterName)
					.IsEqual(new QueryParameter(SchemaUIdParameterName, null))
					.And("SysPackage", "SysWorkspaceId").IsEqual(new QueryParameter(WorkspaceIdParameterName, null))
					.OrderByDesc("SysSchemaSource", "CreatedOn");
			selectTableSources.InitializeParameters();
			return selectTableSources;
		}

		private Select InitializeSchemaMetaDataSelect() {
			var selectSchemaMetaData = (Select)new Select(SystemUserConnectionInject)
				.Column("SysSchema", SysSchemaIdParameterName)
				.Column("SysSchema", "MetaData")
				.From("SysSchema")
				.InnerJoin("SysPackage").On("SysPackage", SysSchemaIdParameterName).IsEqual("SysSchema", "SysPackageId")
				.Where("SysSchema", SysSchemaUIdParameterName).IsEqual(new QueryParameter(SchemaUIdParameterName, null))
					.And("SysPackage", "SysWorkspaceId").IsEqual(new QueryParameter(WorkspaceIdParameterName, null));
			selectSchemaMetaData.InitializeParameters();
			return selectSchemaMetaData;
		}

		/// <summary>
		/// Initializes delete query for the SysSchemaProperty table for the SysSchemaId parameter.
		/// </summary>
		/// <returns>Query instance.</returns>
		private Delete InitializeSchemaPropertiesDelete() {
			Delete deletePropertiesQuery = ((Delete)new Delete(SystemUserConnectionInject)
				.From("SysSchemaProperty")
				.Where("SysSchemaId").IsEqual(new QueryParameter(SchemaIdParameterName, null, GuidTypeName)));
			deletePropertiesQuery.InitializeParameters();
			return deletePropertiesQuery;
		}

		/// <summary>
		/// Initializes query for the SysPackageId from SysSchema table for the SysSchemaId and SysWorkspaceId parameters.
		/// </summary>
		/// <returns>Select query.</returns>
		private Select InitializePackageIdFromSchemaUIdSelect() {
			var selectQuery = (Select)new Select(SystemUserConnectionInject)
				.Column("SysPackageId")
				.From("VwSysSchemaInWorkspace")
				.Where("SysWorkspaceId").IsEqual(new QueryParameter(WorkspaceIdParameterName, null))
				.And(SysSchemaUIdParameterName).IsEqual(new QueryParameter(SchemaUIdParameterName, null));
			selectQuery.InitializeParameters();
			return selectQuery;
		}

		/// <summary>
		/// Initializes query for the existing record in the SysPackageDependency table
		/// for the SysPackage UId, SysSchema UId and SysWorkspace Id parameters.
		/// </summary>
		/// <returns>Select query.</returns>
		private Select InitializePackageDependencyByUIdAndSchemaUIdSelect() {
			var workspaceIdParameter = new QueryParameter(WorkspaceIdParameterName, null);
			Select packageIdSchemaUidSelect = InitializePackageIdFromSchemaUIdSelect();
			var selectQuery = (Select)new Select(SystemUserConnectionInject).Column(Func.Count(Column.Asterisk()))
				.From("SysPackageDependency").As("Dependency")
				.InnerJoin("SysPackage").As("Package").On("Package", SysSchemaIdParameterName).IsEqual("Dependency", "SysPackageId")
				.InnerJoin("SysPackage").As("PackageDependOn").On("PackageDependOn", SysSchemaIdParameterName).IsEqual("Dependency", "DependOnPackageId")
				.Where("Package", "SysWorkspaceId").IsEqual(workspaceIdParameter)
				.And("PackageDependOn", "SysWorkspaceId").IsEqual(workspaceIdParameter)
				.And("Package", SysSchemaUIdParameterName).IsEqual(new QueryParameter(PackageUIdParameterName, null))
				.And("PackageDependOn", SysSchemaIdParameterName).IsEqual(packageIdSchemaUidSelect);
			selectQuery.InitializeParameters();
			return selectQuery;
		}

		/// <summary>
		/// Updates "LastError" value in schema record.
		/// </summary>
		/// <param name="userConnection">Database connection.</param>
		/// <param name="schemaId">Schema id.</param>
		/// <param name="errorMessage">Error message.</param>
		private void SaveSchemaLastError(UserConnection userConnection, Guid schemaId, string errorMessage) {
			new Update(userConnection, "SysSchema")
					.Set("LastError", Column.Parameter(errorMessage.Truncate(500)))
				.Where(SysSchemaIdParameterName).IsEqual(Column.Parameter(schemaId)).Execute();
		}

		/// <summary>
		/// Adds schema and parents uids to collection.
		/// </summary>
		/// <param name="schemaUId">Schema UId.</param>
		/// <param name="realUIds">Collection of real UIds.</param>
		/// <param name="realUId">Real UId of the last extend item to add.</param>
		private void AddSchemaHierarchyRealUIds(Guid schemaUId, Collection<Guid> realUIds, Guid realUId) {
			if (schemaUId.IsEmpty() || (schemaUId == DefSchema.UId)) {
				return;
			}
			// GetItemByRealUId is dereferenced without a null check, so every UId in the parent
			// chain must resolve to a known item.
			Guid parentUId = GetItemByRealUId(schemaUId).ParentUId;
			// Ancestors always get Guid.Empty, so all of their extenders are included; only the
			// requested schema's own extenders are cut at realUId.
			AddSchemaHierarchyRealUIds(parentUId, realUIds, Guid.Empty);
			realUIds.Add(schemaUId);
			IEnumerable<Guid> extendItems = AllItems.Where(item =>
				item.ExtendParent && item.ParentUId == schemaUId)
				.OrderBy(i => i.PackagePosition)
				.Select(item => item.RealUId);
			// With an empty realUId, every extender is added. Otherwise extenders are added up to
			// and including realUId. If realUId is not among them, all extenders are added anyway.
			if (realUId.IsEmpty()) {
				realUIds.AddRange(extendItems);
			} else {
				foreach (Guid extendItem in extendItems) {
					realUIds.Add(extendItem);
					if (extendItem == realUId) {
						break;
					}
				}
			}
		}

		private void InitializeItemDescriptor(SchemaManagerItemDescriptor descriptor, Stream stream) {
			if (stream != null) {
				using (var dataReader = new JsonDataReader(stream)) {
					descriptor.ReadMetaData(dataReader);
				}
			}
		}

		/// <summary>
		/// Sorts schemas using by default behavior.
		/// </summary>
		/// <param name="userConnection">Database connection.</param>
		/// <param name="schemas">Schema entity collection.</param>
		/// <param name="schemaIds">Schema ids.</param>
		/// <returns>Sorted schema entity collection.</returns>
		private EntityCollection GetSortedSchemas(UserConnection userConnection, EntityCollection schemas,
				IEnumerable<Guid> schemaIds) {
			var sortedSchemas = new EntityCollection(userConnection, "SysSchema", "SystemEntitySchemaManager");
			foreach (Guid schemaId in schemaIds) {
				// Reorders the loaded rows to follow the order of schemaIds. An id that was not
				// loaded makes Find return nothing, and that result is added as is.
				Entity entity = schemas.Find(SysSchemaIdParameterName, schemaId);
				sortedSchemas.Add(entity);
			}
			return sortedSchemas;
		}

		private EntityCollection GetRuntimeSchemasHierarchical(UserConnection userConnection,
			IEnumerable<Guid> schemaIds) {
			var schemas = new EntityCollection(userConnection, "SysSchema", "SystemEntitySchemaManager");
			var selectSchemaMetaData = (Select)new Select(userConnection)
				.Column("SysSchema", SysSchemaIdParameterName)
				.Column("SysSchema", SysSchemaUIdParameterName)
				.Column("SysSchema", SysSchemaNameParameterName)
				.Column("SysSchema", SysSchemaExtendParentParameterName)
				.Column("SysSchema", "MetaData")
				.Column("SysSchema", "ParentId")
				.Column("SysSchema", "ModifiedOn")
				.Column("SysSchema", "SysPackageId")
				.Column("SysPackage", "Position")
				.From("SysSchema")
				.InnerJoin("SysPackage").On("SysPackage", SysSchemaIdParameterName).IsEqual("SysSchema", "SysPackageId")
				.Where("SysSchema", SysSchemaIdParameterName).In(Column.Parameters(schemaIds));
			using (DBExecutor executor = userConnection.EnsureDBConnection()) {
				using (IDataReader reader = selectSchemaMetaData.ExecuteReader(executor)) {
					schemas.Load(reader);
				}
			}
			// The IN query returns rows in arbitrary order, so the caller's id order is restored
			// afterward.
			return GetSortedSchemas(userConnection, schemas, schemaIds);
		}

		private void AddSortedExtendItems(Guid realUId, Collection<ISchemaManagerItem<TSchemaManagerSchema>> result) {
			IEnumerable<ISchemaManagerItem<TSchemaManagerSchema>> extendItems = AllItems.Where(item =>
				item.ExtendParent && item.ParentUId == realUId)
				.OrderByDescending(item => item.PackagePosition);
			result.AddRange(extendItems);
		}

		private void AddFullItemHierarchy(Guid realUId, Collection<ISchemaManagerItem<TSchemaManagerSchema>> result) {
			ISchemaManagerItem<TSchemaManagerSchema> schemaManagerItem = FindItemByRealUId(realUId);
			if (schemaManagerItem == null) {
				return;
			}
			if (schemaManagerItem.ExtendParent) {
				AddFullItemHierarchy(schemaManagerItem.ParentUId, result);
				return;
			}
			AddSortedExtendItems(schemaManagerItem.RealUId, result);
			result.Add(schemaManagerItem);
			AddFullItemHierarchy(schemaManagerItem.ParentUId, result);
		}

		#endregion

	}

	#endregion

}
