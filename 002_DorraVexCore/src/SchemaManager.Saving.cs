/*
 * Saves schema manager items and removes them again. A save writes the SysSchema row, its
 * descriptor and metadata, its resources and its generated sources. The public save path runs
 * InternalSaveSchemaInDB under `_lock`: it first updates the in-memory item collection, then calls
 * InternalSaveSchemaInDb. That method opens one database transaction and runs SaveSchemaItem,
 * content saving and source generation, then commits or rolls back. Helpers copy resource values
 * from the current culture into the default culture, merge parent metadata through JSON difference
 * packages, and take source-control locks. ExecuteWithinReadLock and ExecuteWithinWriteLock wrap
 * callers in `_itemsRefreshLock`, and GenerateToken replaces the shared `_token`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorraVex.Common;
using System.IO;
using System.Reflection;
using System.Text;
using System.Data;
using System.Globalization;
using System.Runtime.InteropServices;
using DorraVex.Common.Culture;
using DorraVex.Core.Configuration;
using DorraVex.Core.DB;
using DorraVex.Core.Entities;
using Newtonsoft.Json;
using Common.Logging;
using DorraVex.Core.ResourceProviders;
using DorraVex.Core.Packages;
using DorraVex.Core.Process;
using DorraVex.Core.Process.Configuration;
using Polly;
using DorraVex.Core.Attributes;
using DorraVex.Common.Hash;
using DorraVex.File.Abstractions;

namespace DorraVex.Core
{
	using Microsoft.CodeAnalysis.CSharp.Syntax;
	using System.ComponentModel;

	#region Class: SchemaManager

	/// <summary>
	/// Represents manager to save and load schemas.
	/// </summary>
	/// <typeparam name="TSchemaManagerSchema">Type of manager schema.</typeparam>
	public abstract partial class SchemaManager<TSchemaManagerSchema> : Manager<ISchemaManagerItem<TSchemaManagerSchema>,
		TSchemaManagerSchema>, ISchemaManager, ISourceCodeSchemaManager
		where TSchemaManagerSchema : Schema, ISchemaManagerSchema<TSchemaManagerSchema>, IManagerItemInstance, ICloneable
	{

	#region Methods: Private

		/// <summary>
		/// Only process-based schemas get an events process; any other instance returns unchanged.
		/// A new embedded process is built from the manager's default embedded process schema and
		/// takes a fresh UId on each call, so a repeated call replaces the earlier events schema
		/// with one that has a different UId. Its name is the schema name plus "EventsProcess", so
		/// "Order" becomes "OrderEventsProcess".
		/// </summary>
		private void CreateDesignItemEventsProcessSchema(ISchemaManagerItem managerItem)
		{
			var schema = managerItem.Instance as ProcessBasedSchema;
			if (schema == null)
			{
				return;
			}
			var defEmbeddedProcessSchema = schema.ProcessSchemaManager.DefEmbeddedProcessSchema;
			schema.EventsProcessSchema = new EmbeddedProcessSchema(defEmbeddedProcessSchema) {
				UId = Guid.NewGuid(),
				OwnerSchema = schema,
				Name = schema.Name + "EventsProcess",
				ParentSchema = defEmbeddedProcessSchema,
				Caption = new LocalizableString(ProcessSchemaManager.ItemCaption)
			};
		}

		/// <summary>
		/// Acts only when the instance is a ProcessSchema and does nothing for other types. It
		/// passes a new DesignModeEventDescriptor so the default event handler properties are built
		/// in design mode.
		/// </summary>
		private void BuildDesignItemDefEventHandlerSchemaProperties(UserConnection userConnection,
			ISchemaManagerItem managerItem)
		{
			var processSchema = managerItem.Instance as ProcessSchema;
			if (processSchema != null)
			{
				userConnection.ProcessSchemaManager.BuildDefEventHandlerSchemaProperties(processSchema, new DesignModeEventDescriptor());
			}
		}

		/// <summary>
		/// Same pattern as above: only a ProcessUserTaskSchema instance receives the default
		/// methods, and other instance types are left untouched.
		/// </summary>
		private void AddDefaultMethodsDesignItemProcessUserTask(UserConnection userConnection, ISchemaManagerItem managerItem)
		{
			var processSchema = managerItem.Instance as ProcessUserTaskSchema;
			if (processSchema != null)
			{
				userConnection.ProcessUserTaskSchemaManager.AddDefaultMethods(processSchema);
			}
		}

		/// <summary>
		/// Both localizable strings read from the same storage and resource manager name. Their
		/// keys come from the optional coreSchemaTypeName combined with "Caption" and
		/// "Description".
		/// </summary>
		private void InitializeSchemaLocalizableValues(ISchemaManagerItem<TSchemaManagerSchema> schemaManagerItem,
			IResourceStorage storage, string resourceManagerName, string coreSchemaTypeName = null)
		{
			string captionKey = StringUtilities.ConcatIfNotEmpty(coreSchemaTypeName, "Caption");
			string descriptionKey = StringUtilities.ConcatIfNotEmpty(coreSchemaTypeName, "Description");
			schemaManagerItem.Caption = new LocalizableString(storage, resourceManagerName, captionKey);
			schemaManagerItem.Description = new LocalizableString(storage, resourceManagerName, descriptionKey);
		}

		/// <summary>
		/// Fills in default-culture values that exist only in the current culture, so the default
		/// culture is not left without text or images. It returns at once when both cultures are
		/// equal. Otherwise both culture names must be keys in the dictionary, because the indexer
		/// throws KeyNotFoundException when one is missing. Only LocalizableString and
		/// LocalizableImage values are copied.
		/// </summary>
		private void ActualizeDefCulture(Dictionary<string /* cultureName */, LocalizableValueCollection> differenceSchemaResources)
		{
			CultureInfo currentCulture = GeneralResourceStorage.CurrentCulture;
			CultureInfo defCulture = GeneralResourceStorage.DefCulture;
			if (defCulture.Equals(currentCulture)) {
				return;
			}
			var defResources = differenceSchemaResources[defCulture.Name];
			var currentResources = differenceSchemaResources[currentCulture.Name];
			foreach (var resource in currentResources.OfType<LocalizableString>()) {
				ActualizeResourceForDefCulture(defResources, defCulture, currentCulture, resource);
			}
			foreach (var resource in currentResources.OfType<LocalizableImage>()) {
				ActualizeResourceForDefCulture(defResources, defCulture, currentCulture, resource);
			}
		}

		/// <summary>
		/// An existing default-culture value always wins; it is never overwritten. When none exists
		/// and the current culture has a value, that value is copied. If no default-culture entry
		/// with this item name exists yet, the current resource is cloned and added first. Example:
		/// current culture "ru-RU" has caption "X" and "en-US" (the default) has nothing, so en-US
		/// receives "X". A null current value changes nothing and adds no clone.
		/// </summary>
		private void ActualizeResourceForDefCulture<T>(LocalizableValueCollection defResources, CultureInfo defCulture,
			CultureInfo currentCulture, LocalizableValue<T> resource) where T : class
		{
			string resourceItemName = resource.ResourceItemName;
			var defResource = defResources.FindByItemName(resourceItemName) as LocalizableValue<T>;
			if (defResource?.GetCultureValue(defCulture, false) != null) {
				return;
			}
			T resourceValue = resource.GetCultureValue(currentCulture, false);
			if (resourceValue != null)
			{
				if (defResource == null)
				{
					defResource = (LocalizableValue<T>) resource.Clone();
					defResources.Add(defResource);
				}
				defResource.SetCultureValue(defCulture, resourceValue);
			}
		}

		/// <summary>
		/// Writes each culture's collection with one shared writer. Each dictionary key must match
		/// the Name of an application culture. The first key that matches none throws
		/// CultureNotFoundException with a localized message, and any cultures after it are not
		/// written.
		/// </summary>
		private void SaveSchemaResourcesInDb(Dictionary<string /* cultureName */, LocalizableValueCollection> schemaResources,
			Guid baseSchemaId, Guid packageId, UserConnection userConnection)
		{
			IConfigurationResourceDBWriter resourceWriter = CreateResourceWriter(userConnection);
			IEnumerable<CultureInfo> allCulturesInfo = GetAllCulturesInfo(userConnection);
			foreach (var schemaResourceElement in schemaResources) {
				string cultureName = schemaResourceElement.Key;
				CultureInfo cultureInfo = allCulturesInfo.FirstOrDefault(info => info.Name == cultureName);
				if(cultureInfo == null) {
					throw new CultureNotFoundException(string.Format(
						(string)new LocalizableString("DorraVex.Core", "SchemaManager.Exception.CanNotGetCultureId"),
						cultureName)
					);
				}
				var localizableValue = schemaResourceElement.Value;
				resourceWriter.WriteResources(localizableValue, cultureInfo, baseSchemaId, packageId);
			}
		}

		/// <summary>
		/// A null or empty UId means nothing is excluded. Matching rows are collected with ToArray
		/// before RemoveRange, so the collection is not changed while it is being enumerated. Every
		/// row with that SysSchemaUId is removed, not just the first one.
		/// </summary>
		private void ExcludeSchemaInHierarchy(EntityCollection schemas, Guid? excludeSchemaUId) {
			if (GuidUtilities.IsNullOrEmpty(excludeSchemaUId)) {
				return;
			}
			Guid schemaUId = excludeSchemaUId.Value;
			var foundSchemas = schemas.Where(schema => schema.GetColumnValue(SysSchemaUIdParameterName).Equals(schemaUId)).ToArray();
			schemas.RemoveRange(foundSchemas);
		}

		/// <summary>
		/// Two deletes with the same schema and package ids: first the localizable values, then the
		/// resource checksum. Rows of the schema in other packages are not touched.
		/// </summary>
		private void DeleteResourcesAndCheksumInOldPackage(Guid packageId, Guid schemaId) {
			var deleteLocalizableValues = InitializePackageSchemaLocalizableValuesDelete();
			QueryParameterCollection parameters = deleteLocalizableValues.Parameters;
			parameters.GetByName(SchemaIdParameterName).Value = schemaId;
			parameters.GetByName(PackageIdParameterName).Value = packageId;
			deleteLocalizableValues.Execute();

			var deleteResourceCheck = InitializePackageSchemaResourceChecksumDelete();
			parameters = deleteResourceCheck.Parameters;
			parameters.GetByName(SchemaIdParameterName).Value = schemaId;
			parameters.GetByName(PackageIdParameterName).Value = packageId;
			deleteResourceCheck.Execute();
		}

		/// <summary>
		/// Cleanup runs only when the schema moved to a different package or was renamed. A new
		/// schema has an empty OldPackageId, so packageMoved is false for it. When OldSchemaName is
		/// null, the current name is used as the old name. Example: a move from package A to B
		/// without a rename deletes with oldSchemaName equal to the current name.
		/// </summary>
		private void DeleteOldResources(ISchemaManagerItem<TSchemaManagerSchema> designItem, SchemaManagerItemInfo schemaInfo) {
			Guid newPackageId = schemaInfo.PackageId;
			Guid oldPackageId = schemaInfo.OldPackageId;
			bool packageMoved = oldPackageId.IsNotEmpty() && !oldPackageId.Equals(newPackageId);
			string oldSchemaName = schemaInfo.OldSchemaName ?? schemaInfo.SchemaName;
			if (packageMoved || schemaInfo.IsRenamed) {
				DeleteOldSchemaResources(designItem, schemaInfo, oldPackageId, oldSchemaName, newPackageId, packageMoved);
			}
		}

		/// <summary>
		/// Saves the schema row, content and generated sources inside one transaction. The commit
		/// runs only when source generation was skipped or succeeded; when it was attempted and
		/// failed, the method returns false before the commit, and the using block then disposes
		/// the executor without committing. In that case the item-saved event is not raised.
		/// </summary>
		private bool InternalSaveSchemaInDb(ISchemaManagerItem<TSchemaManagerSchema> designItem, bool removeDesignItem, UserConnection userConnection,
			bool validateNamePrefixes, Guid packageId, bool isNew, bool lockSchemaInSourceControlStorage = false)
		{
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				dbExecutor.StartTransaction();
				try {
					// SaveSchemaItem also records the old name, package and parent, which later
					// cleanup steps compare against the new values.
					SchemaManagerItemInfo schemaInfo = SaveSchemaItem(designItem, packageId, validateNamePrefixes, userConnection, lockSchemaInSourceControlStorage);
					schemaInfo.IsSchemaNew = isNew;
					SetMetaItemsCreatedInPackage(designItem.Instance, packageId);
					SaveSchemaContent(designItem, schemaInfo, userConnection);
					bool isGenerationSucceeded = false;
					// Generation is skipped only for "EntitySchemaManager" when
					// UseEntitySchemaGenerator is off and the package is of type Assembly.
					// Example: an entity schema in an Assembly package with the generator off
					// commits without generating sources. Every other manager name always
					// generates.
					bool isGenerateSchemaSource = GlobalAppSettings.UseEntitySchemaGenerator
						|| Name != "EntitySchemaManager" 
						|| (Name == "EntitySchemaManager" && !(schemaInfo.PackageType == PackageType.Assembly));
					if (isGenerateSchemaSource) {
						isGenerationSucceeded = GenerateSchemaSources(designItem.Instance, schemaInfo.SchemaId, userConnection);
					}
					// Additional sources are generated whether or not the main generation
					// succeeded, and before the success check.
					if (GlobalAppSettings.FeatureUseODataV4BackRefProperties) {
						GenerateAdditionalSources(designItem.Instance, userConnection);
					}
					// Only a generation that was attempted and failed stops the save. A skipped
					// generation still reaches the commit.
					if (isGenerateSchemaSource && !isGenerationSucceeded) {
						if (removeDesignItem) {
							RemoveDesignedItemFromSessionData(designItem);
						}
						return false;
					}
					dbExecutor.CommitTransaction();
				} catch {
					dbExecutor.RollbackTransaction();
					throw;
				}
				var eventArgs = new SchemaManagerItemAfterSaveEventArgs(designItem, isNew, userConnection);
				OnItemSaved(eventArgs);
			}
			return true;
		}

		/// <summary>
		/// Returns, for each schema name of this manager, the latest ModifiedOn among its package
		/// resource rows in the packages of the given workspace. When AppConnection is null, it
		/// returns an empty dictionary without querying.
		/// </summary>
		private IDictionary<string, DateTime> GetLastSchemaResourceModification(UserConnection userConnection, Guid workspaceId)
		{
			var modifications = new Dictionary<string, DateTime>();
			if (AppConnection == null) {
				return modifications;
			}
			// Subquery that selects the SysPackage rows belonging to the workspace; the outer
			// query keeps only resources whose SysPackageId is among them.
			var packageIdSelect = ((Select)new Select(userConnection).Column("SysPackage", SysSchemaIdParameterName)
				.From("SysPackage")
				.Where("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(workspaceId)));
			((Select)new Select(userConnection)
				.Column("SysSchema", SysSchemaNameParameterName).As(SysSchemaNameParameterName)
				.Column(Func.Max(PackageResourcesSchemaName, "ModifiedOn")).As("MaxModifiedOn")
				.From(PackageResourcesSchemaName)
				.InnerJoin("SysSchema").On("SysSchema", SysSchemaIdParameterName).IsEqual(PackageResourcesSchemaName, "SysSchemaId")
				.Where(PackageResourcesSchemaName, "SysPackageId").In(packageIdSelect)
				.And("SysSchema", "ManagerName").IsEqual(Column.Parameter(Name))
				.GroupBy("SysSchema", SysSchemaNameParameterName)
			).ExecuteReader(dataReader => {
				// Grouping by schema name yields one row per name, so Add never sees a duplicate
				// key.
				string schemaName = DBUtilities.GetColumnValue<string>(dataReader, SysSchemaNameParameterName);
				DateTime maxModifiedOn = DBUtilities.GetColumnValue<DateTime>(dataReader, "MaxModifiedOn");
				modifications.Add(schemaName, maxModifiedOn);
			});
			return modifications;
		}

		private void GenerateToken()
		{
			// Each call replaces `_token` with a new random Guid string.
			_token = Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Locks only when the caller asks for it and the row is not already locked. If the lock is
		/// held by someone else, it throws SvnLockException with that user's name. On success it
		/// sets IsLocked only on the in-memory row; in SaveSchemaItem the row is saved afterwards,
		/// which persists the flag.
		/// </summary>
		private void LockSysSchemaIfNecessary(UserConnection userConnection, Configuration.SysSchema sysSchema, ISchemaManagerItem<TSchemaManagerSchema> item, bool lockSchemaInSourceControlStorage) {
			if (lockSchemaInSourceControlStorage && !sysSchema.IsLocked) {
				SchemaLocker locker = CreateSchemaLocker(userConnection);
				var schemaInfo = new PackageElementInfo {
					ElementName = item.Name,
					PackageUId = item.Instance.PackageUId,
					PackageName = sysSchema.SysPackageName
				};
				string lockerUserName;
				if (!locker.TryLockElement(schemaInfo, out lockerUserName)) {
					throw new SvnLockException(lockerUserName);
				}
				sysSchema.IsLocked = true;
			}
		}

		/// <summary>
		/// Applies this schema's stored difference package (its MetaData column) on top of the
		/// parent metadata and replaces the ref stream with the merged result. A missing MetaData
		/// stream gives a null string to the package.
		/// </summary>
		private void ActualizeSchemaMetaData(EntityCollection schemas, Configuration.SysSchema currentSchema, ref Stream parentSchemaMetaData) {
			using(Stream rawData = currentSchema.GetStreamValue("MetaData")) {
				var rawDataStr = rawData != null ? rawData.GetContent() : null;
				// On Linux, "\r\n" in the stored metadata is replaced with Environment.NewLine
				// before parsing.
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) {
					rawDataStr = rawDataStr?.Replace("\r\n", Environment.NewLine);
				}
				var schemaDifferencePackage = new JsonDataDifferencePackage(rawDataStr);
				try {
					ActualizeSchemaDifferencePackage(schemaDifferencePackage);
					parentSchemaMetaData = schemaDifferencePackage.Apply(parentSchemaMetaData);
				} catch(JsonReaderException exception) {
					// Only JSON read errors are turned into InstanceActivationException. The
					// message names the first schema in the collection and the concatenated names
					// of all of them. Other exceptions pass through unchanged.
					string schemaName = ((Configuration.SysSchema) schemas.First.Value).Name;
					string parentSchemaName = StringUtilities.Concat(
						schemas.Select(schema => ((Configuration.SysSchema) schema).Name));
					string exceptionMessage = string.Format(
						(string) new LocalizableString("DorraVex.Core", "SchemaManager.Exception.CanNotCreateSchemaInstanceFromMetaData"),
						schemaName, parentSchemaName);
					_log.Error(exceptionMessage, exception);
					throw new InstanceActivationException(exceptionMessage, exception);
				}
			}
		}

		private IEnumerable<CultureInfo> GetAllCulturesInfo(UserConnection userConnection)
		{
			return GetAllAppCulturesInfo(userConnection).Select(info => info.CultureInfo);
		}

		/// <summary>
		/// The write lock is released in finally, so an exception from the action does not leave
		/// `_itemsRefreshLock` held.
		/// </summary>
		private void ExecuteWithinWriteLock(Action action)
		{
			_itemsRefreshLock.EnterWriteLock();
			try
			{
				action();
			}
			finally
			{
				_itemsRefreshLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Holds the read lock only while func runs and returns its result; finally releases the
		/// lock even when func throws.
		/// </summary>
		private TResult ExecuteWithinReadLock<TResult>(Func<TResult> func)
		{
			_itemsRefreshLock.EnterReadLock();
			try
			{
				return func();
			}
			finally
			{
				_itemsRefreshLock.ExitReadLock();
			}
		}

		private Guid GetWorkspaceId()
		{
			// Uses the workspace of the injected system user connection, not that of any calling
			// user's connection.
			return SystemUserConnectionInject.Workspace.Id;
		}

		private ISchemaManagerItem<TSchemaManagerSchema> GetRealItemByName(Guid packageUId, string name)
		{
			// Matches on both package UId and name. Single throws when no item or more than one
			// item matches.
			return AllItems.Single(item => item.PackageUId == packageUId && item.Name == name);
		}

		private void RemoveItem(ISchemaManagerItem<TSchemaManagerSchema> item, UserConnection userConnection)
		{
			// Referencing schema UIds are gathered before the removing event and the deletion,
			// while the schema still exists. Sources for those schemas are regenerated only after
			// it is gone. With the base implementations, the list is empty and no sources are
			// generated.
			var itemBeforeRemoveEventArgs = new SchemaManagerItemBeforeRemoveEventArgs(item);
			IEnumerable<Guid> referenceSchemaUIds = GetItemReferenceSchemaUIds(item.Id, userConnection);
			OnItemRemoving(itemBeforeRemoveEventArgs);
			RemoveSchema(item.Id, userConnection);
			Remove(item);
			GenerateReferenceSchemaSources(referenceSchemaUIds, userConnection);
			var itemAfterRemoveEventArgs = new SchemaManagerItemAfterRemoveEventArgs(item);
			OnItemRemoved(itemAfterRemoveEventArgs);
		}

		private ISchemaManagerItem<TSchemaManagerSchema> CreateManagerItem(UserConnection userConnection, Guid packageUId, string name,
			TSchemaManagerSchema parentSchema, Guid managerItemUId, bool extendParent)
		{
			// If CreateSchema yields no instance, the item is returned without any package
			// information.
			var item = CreateSchema(name, parentSchema, userConnection, managerItemUId, true);
			TSchemaManagerSchema schema = item.Instance;
			if (schema == null) {
				return item;
			}
			// The package UId is mapped to a package id within the connection's workspace, and the
			// item records the package it was created in.
			schema.CreatedInPackageId = PackageIdentifierMapper.GetIdByUId(packageUId, userConnection.Workspace.Id);
			schema.ExtendParent = extendParent;
			schema.PackageUId = packageUId;
			return item;
		}

		/// <summary>
		/// Unlike LockSysSchemaIfNecessary, this always tries to lock and does not check any row
		/// flag. A failed lock throws SvnLockException with the name of the user who holds it.
		/// </summary>
		private void LockPackageElement(UserConnection userConnection, PackageElementInfo schemaInfo) {
			string schemaLockerUserName;
			if (!CreateSchemaLocker(userConnection)
					.TryLockElement(schemaInfo, out schemaLockerUserName)) {
				throw new SvnLockException(schemaLockerUserName);
			}
		}

		private Configuration.SysSchema GetSysSchemaByUId(UserConnection userConnection, Guid schemaUId) {
			Configuration.SysSchema sysSchema = CreateSysSchema(userConnection);
			// Looks up the row by its SysSchemaUId column and throws ItemNotFoundException
			// carrying the UId when no row matches.
			if (!sysSchema.FetchFromDB(sysSchema.Schema.Columns.GetByName(SysSchemaUIdParameterName),
						schemaUId, true)) {
				throw new ItemNotFoundException(
					new LocalizableString("DorraVex.Core", "MetaItemCollection.Exception.ItemNotFoundBy.UId"),
					schemaUId.ToString());
			}
			return sysSchema;
		}

		/// <summary>
		/// Maps the default schema's UId to Guid.Empty so the default root is stored as "no
		/// parent"; every other UId passes through. Example: a ParentUId equal to DefSchema.UId
		/// becomes Guid.Empty.
		/// </summary>
		private Guid FixParentPropertyUId(Guid parentPropertyUId) {
			if (parentPropertyUId == DefSchema.UId) {
				return Guid.Empty;
			}
			return parentPropertyUId;
		}

	#endregion

	#region Methods: Protected
		
		/// <summary>
		/// Sets schema manager items for base class.
		/// </summary>
		/// <param name="schemaManagerItems"><see cref="SchemaManagerItemCollection{TSchemaManagerSchema}"/>.</param>
		private protected virtual void SetSchemaManagerItems(SchemaManagerItemCollection<TSchemaManagerSchema> schemaManagerItems) {
		}

		/// <summary>
		/// Removes schema and all items associated with it.
		/// </summary>
		/// <param name="schemaId">Schema manager item unique identifier.</param>
		private protected virtual void RemoveSchema(Guid schemaId) {
			// The reference delete gets the same id as both the schema id and the referenced
			// schema id, covering links from and to this schema. After that come properties,
			// checksums, resources and sources. The SysSchema row itself is deleted last, after
			// every row keyed by its id.
			var reference = InitializeEntitySchemaReferencesDelete();
			QueryParameterCollection parameters = reference.Parameters;
			parameters.GetByName(SchemaIdParameterName).Value = schemaId;
			parameters.GetByName(ReferenceSchemaIdParameterName).Value = schemaId;
			reference.Execute();

			var schemaProperty = InitializeSchemaPropertiesDelete();
			schemaProperty.Parameters.GetByName(SchemaIdParameterName).Value = schemaId;
			schemaProperty.Execute();
			var checksum = GetSchemaResourceConnectionDelete(PackageResourceChecksumsSchemaName);
			checksum.Parameters.GetByName(SchemaIdParameterName).Value = schemaId;
			checksum.Execute();
			var resource = GetSchemaResourceConnectionDelete(PackageResourcesSchemaName);
			resource.Parameters.GetByName(SchemaIdParameterName).Value = schemaId;
			resource.Execute();
			var schemaSource = CreateSchemaSourcesDelete();
			schemaSource.Parameters.GetByName(SchemaIdParameterName).Value = schemaId;
			schemaSource.Execute();

			var schemaDelete = InitializeSchemaDelete();
			schemaDelete.Parameters.GetByName(SchemaIdParameterName).Value = schemaId;
			schemaDelete.Execute();
		}

		/// <summary>
		/// Gets the value of the data reader field as an Identifier type.
		/// </summary>
		/// <param name="dataReader">IDataReader object reference.</param>
		/// <param name="index">Reference field index.</param>
		/// <returns>Field value.</returns>
		[Obsolete("7.14.4 | Method is not in use and will be removed in upcoming builds")]
		protected static Guid GetDataReaderAsGuid(IDataReader dataReader, int index) {
			object valueObject = dataReader.GetValue(index);
			// Guid values are returned as they are; any other value is parsed from its ToString
			// text, and that parse throws when the text is not a Guid.
			return !(valueObject is Guid) ? new Guid(valueObject.ToString()) : (Guid) valueObject;
		}

		/// <inheritdoc />
		protected override IManagerItemCollection<IManagerItem> CreateItemCollection() {
			// The manager's SchemaManagerItems collection serves as the base class's item
			// collection.
			return SchemaManagerItems;
		}

		/// <inheritdoc />
		protected override void ClearItems(object sender, EventArgs eventArgs) {
			base.ClearItems(sender, eventArgs);
			// After the base clears the items, InitializeItems fills the collection again, so it
			// is never left empty after a clear.
			InitializeItems();
		}

		/// <inheritdoc />
		protected override TSchemaManagerSchema InitializeInstance(ISchemaManagerItem<TSchemaManagerSchema> item) {
			// The schema is built from Assembly. If the result is not a TSchemaManagerSchema, the
			// `as` cast stores null on the item.
			item.Instance = InitializeSchema(item, Assembly) as TSchemaManagerSchema;
			return item.Instance;
		}

		/// <inheritdoc />
		protected override TSchemaManagerSchema InitializeSafeInstance(ISchemaManagerItem<TSchemaManagerSchema> item) {
			// Assembly is passed only once IsAssemblyInitialized is true; before that, null is
			// passed.
			item.Instance =
				InitializeSafeSchema(item, IsAssemblyInitialized ? Assembly : null) as TSchemaManagerSchema;
			return item.Instance;
		}

		/// <summary>
		/// Generates source code.
		/// </summary>
		/// <param name="referenceSchemaUIds">List of schema unique identifiers.</param>
		/// <param name="userConnection">Configuration user connection.</param>
		protected virtual void GenerateReferenceSchemaSources(IEnumerable<Guid> referenceSchemaUIds, UserConnection userConnection) {
		}

		/// <summary>
		/// Returns list of schema unique identifiers in which schema with id "schemaId" is involved.
		/// </summary>
		/// <param name="schemaId">Schema unique identifier.</param>
		/// <param name="userConnection">Configuration user connection.</param>
		/// <returns>List of schema unique identifiers.</returns>
		protected virtual IEnumerable<Guid> GetItemReferenceSchemaUIds(Guid schemaId, UserConnection userConnection) {
			// The base returns an empty list, so RemoveItem regenerates no reference sources
			// unless a subclass overrides this.
			return new List<Guid>();
		}

		/// <summary>
		/// Extends specified <see cref="SysSchema"/> with specific properties.
		/// </summary>
		/// <param name="schema"><see cref="SysSchema"/> object.</param>
		/// <param name="item">Meta schema that contain specified properties.</param>
		protected virtual void SetCustomProperties(SysSchema schema, TSchemaManagerSchema item) {
		}

		/// <summary>
		/// Updates <paramref name="select"/> query with specific schema manager properties and columns.
		/// </summary>
		/// <param name="select">Query that request specific schema manager properties.</param>
		protected virtual void SelectCustomProperties(Select select) {}

		/// <summary>
		/// Obtains specific schema manager properties from <paramref name="dr"/> and sets them to <paramref name="item"/>.
		/// </summary>
		/// <param name="item">Schema manager item which recieves specific properties.</param>
		/// <param name="dr">Data source of specific property values.</param>
		protected virtual void SetCustomProperties(ISchemaManagerItem<TSchemaManagerSchema> item, IDataReader dr) {
		}

		/// <summary>
		/// Extends specified schema manager item with specific properties which have been able after opening schema.
		/// </summary>
		/// <param name="item"><see cref="ISchemaManagerItem"/>.</param>
		/// <param name="schema">Meta schema that contain specified properties.</param>
		protected virtual void SetCustomProperties(ISchemaManagerItem<TSchemaManagerSchema> item, TSchemaManagerSchema schema) {}

		/// <summary>
		/// Creates schema manager item.
		/// </summary>
		/// <returns>Schema manager item.</returns>
		protected virtual ISchemaManagerItem<TSchemaManagerSchema> CreateItem() {
			// Each item is bound to this manager and starts with an empty descriptor.
			return new SchemaManagerItem<TSchemaManagerSchema>(this) {
				Descriptor = new SchemaManagerItemDescriptor()
			};
		}

		/// <summary>
		/// Saves schema meta data in metadata column of specified <paramref name="sysSchema"/> object.
		/// </summary>
		/// <param name="schema">Schema meta data.</param>
		/// <param name="sysSchema">SysSchema where meta data will be stored.</param>
		/// <param name="userConnection">Configuration user connection</param>
		/// <returns>Serialized string of meta data.</returns>
		protected virtual string SaveMetaData(TSchemaManagerSchema schema, SysSchema sysSchema, UserConnection userConnection) {
			using (IMetaDataSerializer serializer = GetMetaDataSerializer(userConnection)) {
				using (var memoryStream = new MemoryStream()) {
					// The schema is serialized into memory, stored through the MemoryStream
					// overload, and the same bytes are returned decoded as UTF-8 text.
					serializer.Serialize(schema, memoryStream);
					SaveMetaData(memoryStream, sysSchema, schema.SchemaManagerItem);
					return memoryStream.ToString(Encoding.UTF8);
				}
			}
		}

		protected virtual void SaveMetaData(MemoryStream metaData, SysSchema sysSchema, ISchemaManagerItem item) {
			// Stores the stream in the MetaData column and saves the row right away.
			sysSchema.SetStreamValue("MetaData", metaData);
			sysSchema.Save(true, true);
		}

		/// <summary>
		/// Saves specified schema manager <paramref name="item"/> into the database.
		/// </summary>
		/// <param name="item">Schema manager item that contains data to be saved.</param>
		/// <param name="packageId">Unique identifier of the package to be saved in.</param>
		/// <param name="validateNamePrefixes">Specifies if names of creating source code elements should be checked with package service.</param>
		/// <param name="userConnection">Configured user connection to conults and packages.</param>
		/// <param name="lockSchemaInSourceControlStorage">Specifies if schema element should be locked in source control storage if it is supported by the package service.</param>
		/// <returns>New identifier from data base table.</returns>
		protected virtual SchemaManagerItemInfo SaveSchemaItem(ISchemaManagerItem<TSchemaManagerSchema> item, Guid packageId,
				bool validateNamePrefixes, UserConnection userConnection = null, bool lockSchemaInSourceControlStorage = false) {
			// The row is always read through the system user connection; the passed userConnection
			// is used for the package provider, the creator and locking.
			SysSchema sysSchema = CreateSysSchema(SystemUserConnectionInject);
			IPackageProvider packageProvider = CreatePackageProvider(userConnection);
			Package package = packageProvider.FindPackageDescriptorById(packageId);
			string newPackageName = package.Name;
			var result = new SchemaManagerItemInfo {
				SchemaName = item.Name,
				PackageId = packageId,
				PackageName = newPackageName,
				PackageType = package.PackageType
			};
			// When the item has no row yet, a new one is prepared with the item's Id and UId and
			// this manager's name, and it starts locked.
			if (!sysSchema.FetchFromDB(item.Id, true)) {
				SetCreatedById(userConnection, sysSchema);
				sysSchema.SetDefColumnValues();
				sysSchema.Id = item.Id;
				sysSchema.UId = item.UId;
				sysSchema.ManagerName = Name;
				sysSchema.IsLocked = true;
				result.SchemaId = item.Id;
			} else {
				// For an existing row, the old name, package and parent are recorded so renames
				// and package moves can be detected later.
				result.SchemaId = sysSchema.Id;
				result.OldSchemaName = sysSchema.Name;
				result.OldPackageId = sysSchema.SysPackageId;
				result.OldPackageName = packageProvider.GetPackageNameById(sysSchema.SysPackageId);
				result.OldParentSchemaId = sysSchema.ParentId;
				LockSysSchemaIfNecessary(userConnection, sysSchema, item, lockSchemaInSourceControlStorage);
			}
			TSchemaManagerSchema schema = item.Instance;
			bool extendParent = result.ExtendParent = schema.ExtendParent;
			// When the parent is not the default schema, ParentId is resolved by the parent's UId
			// in the system workspace. An empty result is stored as null.
			if (schema.ParentSchemaUId != DefSchema.UId) {
				Guid parentSchemaId = GetSchemaIdBySchemaUId(schema.ParentSchemaUId, SystemUserConnectionInject.Workspace.Id);
				// A parent with no row of its own (a core schema) is saved as a null ParentId.
				sysSchema.SetColumnValue("ParentId", parentSchemaId.IsEmpty() ? null : (object)parentSchemaId);
				result.ParentSchemaId = parentSchemaId;
				if (extendParent) {
					// An extending schema takes its parent's name, e.g. one that replaces
					// "Account" is saved under the name "Account".
					item.Name = schema.Name = schema.ParentSchema.Name;
				}
			} else {
				sysSchema.SetColumnValue("ParentId", null);
			}
			sysSchema.Name = item.Name;
			sysSchema.SysPackageId = packageId;
			sysSchema.ExtendParent = extendParent;
			sysSchema.DenyExtending = schema.DenyExtending;
			sysSchema.SetColumnValue("Caption", item.Caption);
			sysSchema.IsChanged = true;
			// The checksum is the MD5 of a random Guid, so every save gives the row a new
			// checksum.
			byte[] checksum = Guid.NewGuid().ToByteArray();
			sysSchema.Checksum = HashProvider.GetMD5HashByByteArray(checksum);
			SetCustomProperties(sysSchema, schema);
			ActualizeItemDescriptor(item);
			using (var ms = new MemoryStream()) {
				using (var writer = new JsonDataWriter(new JsonDataWriterSettings(), ms)) {
					item.Descriptor.WriteMetaData(writer);
				}
				// The descriptor JSON is rewound to the start and saved while the stream is still
				// open; SaveItem must run inside this using block.
				ms.Flush();
				ms.Position = 0;
				sysSchema.SetStreamValue("Descriptor", ms);
				SaveItem(sysSchema, item);
			}
			UpdatePropertyInDb(item, sysSchema.Id);
			SetPackageResourceChecksumChanged(packageId, result.BaseSchemaId);
			return result;
		}

		protected virtual void SaveSchemaContent(ISchemaManagerItem<TSchemaManagerSchema> item) {}

		protected virtual void SaveItem(SysSchema schema, ISchemaManagerItem<TSchemaManagerSchema> item) {
			schema.Save(true, true);
		}

		protected virtual void SaveMetaDataDifferencePackage(TSchemaManagerSchema schema, SysSchema sysSchema,
				string schemaMetaData, UserConnection userConnection, bool isNew) {
			// A schema without a parent keeps the metadata already saved and gets no difference
			// package.
			if (schema.ParentSchema == null) {
				return;
			}
			EntityCollection parentSchemas;
			// New or non-extending schemas build the parent chain from the parent UId within the
			// schema's package. An existing extending schema builds the chain from its own UId and
			// drops the first entry.
			if (!schema.ExtendParent || isNew) {
				Guid packageId = WorkspaceUtilities.GetPackageIdByUId(schema.PackageUId, userConnection);
				parentSchemas = GetParentSchemas(schema.ParentSchemaUId, userConnection, true, packageId);
			} else {
				parentSchemas = GetParentSchemas(schema.UId, userConnection, false, Guid.Empty);
				parentSchemas.RemoveFirst();
			}
			string parentMetaData = string.Empty;
			if (parentSchemas.Count > 0) {
				using (Stream parentSchemaMetaData = ActualizeSchemaMetaData(parentSchemas)) {
					using(var reader = new StreamReader(parentSchemaMetaData)) {
						parentMetaData = reader.ReadToEnd();
					}
				}
			}
			// No parent metadata means nothing to diff against, so the stored metadata stays as it
			// is.
			if (parentMetaData == string.Empty) {
				return;
			}
			// The difference between this schema's metadata and the merged parent metadata is
			// built, adjusted by ModifyMetaDataProperty, and saved while the writer is still open.
			var schemaDifferencePackage = CreateJsonDataDifferencePackage(schemaMetaData, parentMetaData);
			ModifyMetaDataProperty(schemaDifferencePackage, schema);
			using(var memMappedFileDataStream = new MemoryStream()) {
				using(var writer = new StreamWriter(memMappedFileDataStream)) {
					writer.Write(schemaDifferencePackage.Write());
					writer.Flush();
					SaveMetaData(memMappedFileDataStream, sysSchema, schema.SchemaManagerItem);
				}
				memMappedFileDataStream.Flush();
			}
		}

		protected virtual bool InternalSaveSchemaInDB(ISchemaManagerItem<TSchemaManagerSchema> designItem, Guid packageUId,
				bool removeDesignItem, UserConnection userConnection, bool validateNamePrefixes, bool lockSchemaInSourceControlStorage = false) {
			// The whole save runs under `_lock`, so saves through this manager run one at a time.
			lock (_lock) {
				Guid packageId = WorkspaceUtilities.GetPackageIdByUId(packageUId, userConnection);
				Guid schemaUId = designItem.UId;
				ISchemaManagerItem<TSchemaManagerSchema> item = FindItemByRealUId(schemaUId);
				bool isNew = item == null;
				// OldName is set for existing items and for extending ones, both before any rename
				// is applied.
				if (!isNew || designItem.ExtendParent) {
					designItem.Instance.OldName = designItem.Name;
				}
				if (isNew) {
					// A new item is cloned from the design item and added to the collection before
					// the database write. If that write throws, the clone is removed again in the
					// catch block.
					item = (ISchemaManagerItem<TSchemaManagerSchema>) designItem.Clone();
					item.PackageUId = packageUId;
					item.PackagePosition = GetPackagePosition(userConnection, packageUId);
					Add(item);
				} else {
					// Name and caption of an existing item change only when renaming is enabled.
					// Parent UIds are synced only when that feature is on, with the default schema
					// stored as an empty UId.
					if (IsSchemaRenamingEnabled) {
						item.Name = designItem.Name;
						item.Caption = designItem.Caption;
					}
					if (IsSyncParentForChangedManagerItemEnabled) {
						if (item.ParentUId != designItem.ParentUId) {
							item.ParentUId = FixParentPropertyUId(designItem.ParentUId);
						}
						if (item.RealParentItemUId != designItem.RealParentItemUId) {
							item.RealParentItemUId = FixParentPropertyUId(designItem.RealParentItemUId);
						}
					}
					item.AssignExtraProperties(designItem.ExtraProperties);
					if (!GlobalAppSettings.FeatureOptimizeManagersSynchronization) {
						item.DropInstance();
					}
				}
				// With the optimization flag on, the cached instance is dropped for new and
				// existing items alike. With it off, only existing items drop their instance, in
				// the branch above.
				if (GlobalAppSettings.FeatureOptimizeManagersSynchronization) {
					item.DropInstance();
				}
				try {
					return InternalSaveSchemaInDb(designItem, removeDesignItem, userConnection, validateNamePrefixes,
						packageId, isNew, lockSchemaInSourceControlStorage);
				} catch (Exception exception) {
					// The exception is logged and rethrown. For a new item, it is also removed
					// from the manager and from session data, so no half-saved item is left
					// behind.
					_log.Error(exception.Message, exception);
					if (isNew) {
						RemoveItemByUId(schemaUId, userConnection);
						RemoveDesignedItemFromSessionData(designItem);
					}
					throw;
				}
			}
		}

	#endregion

	}

	#endregion

}
