/*
 * Manages user-task process schemas. It creates their instances and items, gives a new schema its
 * default overridable methods, and keeps contract metadata for each schema as JSON in a workspace
 * cache group. The designer flag, read through UseNewProcessUserTaskSchemaDesigner, decides which
 * default methods AddDefaultMethods adds and whether SaveSchemaContent writes anything. Cache keys
 * combine the package UId and the schema UId. Saving an item removes its key, and the whole group
 * is expired either after InitializeItems or in Clear, depending on the
 * synchronization-optimization flag. The extension class below performs every cache read, write
 * and removal.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Configuration;
	using System.IO;
	using System.Reflection;
	using System.Runtime.Serialization.Json;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core.DesignMode;
	using DorraVex.Core.Store;
	using DorraVex.Core.CodeGeneration;

	#region Class: ProcessUserTaskSchemaManager

	public class ProcessUserTaskSchemaManager : FileSystemEnabledSchemaManager<ProcessUserTaskSchema>
	{

		#region Fields: Private

		/// <summary>
		/// Starts as None, so the designer flag follows the global setting until the property
		/// setter assigns a value for this manager alone.
		/// </summary>
		private Option<bool> _useNewProcessUserTaskSchemaDesigner = Option<bool>.None;

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Seeded once from the global setting when the manager is constructed;
		/// CreateSchemaInstance reads it on every call.
		/// </summary>
		internal bool UseSchemaInstanceFromMetaData { get; set; } =
			GlobalAppSettings.FeatureUseProcessUserTaskSchemaFromMetaData;

		#endregion

		#region Constructors: Public

		public ProcessUserTaskSchemaManager() : base() {
			// GetGenerator passes this namespace on, so generated user-task classes are placed in
			// it.
			Namespace = "DorraVex.Core.Process.Configuration";
		}

		#endregion

		#region Properties: Protected

		protected override string ItemTypeName => "ProcessUserTask";

		internal bool UseNewProcessUserTaskSchemaDesigner {
			// Example: if nothing was assigned, this returns the global feature flag; after the
			// setter receives false, it returns false even when the global flag is true.
			get => _useNewProcessUserTaskSchemaDesigner.ValueOr(GlobalAppSettings.FeatureUseNewProcessUserTaskSchemaDesigner);
			set => _useNewProcessUserTaskSchemaDesigner = Option<bool>.Some(value);
		}

		#endregion

		#region Properties: Public

		public override string ItemCaption =>
			new LocalizableString("DorraVex.Core", "ProcessUserTaskSchemaManager.ItemCaption");

		public override string ResourceManagerName => "DorraVex.Core";

		#endregion

		#region Methods: Private

		/// <summary>
		/// Adds a GetExecutionData override whose generated body returns an empty string. Each call
		/// creates a fresh UId and adds a new method, so calling it twice leaves two entries.
		/// </summary>
		private static void AddGetExutionData(ProcessUserTaskSchema schema) {
			SchemaMethod getExecutionDataMethod = new SchemaMethod() {
				UId = Guid.NewGuid(),
				Name = "GetExecutionData",
				CreatedInSchemaUId = schema.UId,
				ResultValueTypeName = "string",
				IsOverride = true,
				IsCustom = true,
				Body = "return string.Empty;"
			};
			schema.Methods.Add(getExecutionDataMethod);
		}

		/// <summary>
		/// The generated body only forwards to the base GetNotificationData, giving user code a
		/// ready override point.
		/// </summary>
		private static void AddGetNotificationData(ProcessUserTaskSchema schema) {
			SchemaMethod getNotificationDataMethod = new SchemaMethod() {
				UId = Guid.NewGuid(),
				Name = "GetNotificationData",
				CreatedInSchemaUId = schema.UId,
				ResultValueTypeName = "ProcessElementNotification",
				IsOverride = true,
				IsCustom = true,
				Body = "return base.GetNotificationData();"
			};
			schema.Methods.Add(getNotificationDataMethod);
		}

		/// <summary>
		/// The method is added to the schema first and gets its argument afterwards; the argument
		/// has to exist because the body passes "parameters" to the base call.
		/// </summary>
		private static void AddCancelExecutingMethod(ProcessUserTaskSchema schema) {
			SchemaMethod cancelExecutingMethod = new SchemaMethod() {
				UId = Guid.NewGuid(),
				Name = "CancelExecuting",
				CreatedInSchemaUId = schema.UId,
				IsOverride = true,
				IsCustom = true,
				Body = "base.CancelExecuting(parameters);"
			};
			schema.Methods.Add(cancelExecutingMethod);
			// Declared as params object[] under the name "parameters", matching the identifier
			// used in the body text.
			cancelExecutingMethod.Arguments.Add(new SchemaMethodArgument {
				UId = Guid.NewGuid(),
				Name = "parameters",
				CreatedInSchemaUId = schema.UId,
				ValueTypeName = "object[]",
				IsParams = true
			});
		}

		/// <summary>
		/// Same shape as CancelExecuting, but it returns bool, so the body returns the base call's
		/// result.
		/// </summary>
		private static void AddCompleteExecutingMethod(ProcessUserTaskSchema schema) {
			SchemaMethod completeExecutingMethod = new SchemaMethod() {
				UId = Guid.NewGuid(),
				Name = "CompleteExecuting",
				CreatedInSchemaUId = schema.UId,
				ResultValueTypeName = "bool",
				IsOverride = true,
				IsCustom = true,
				Body = "return base.CompleteExecuting(parameters);"
			};
			schema.Methods.Add(completeExecutingMethod);
			completeExecutingMethod.Arguments.Add(new SchemaMethodArgument {
				UId = Guid.NewGuid(),
				Name = "parameters",
				CreatedInSchemaUId = schema.UId,
				ValueTypeName = "object[]",
				IsParams = true
			});
		}

		#endregion

		#region Methods: Protected

		protected override ProcessUserTaskSchema InitializeDefSchema() {
			return new ProcessUserTaskSchema(this);
		}

		protected override bool InitializeItems() {
			var result = base.InitializeItems();
			// With the optimization flag on, the contract cache group is expired here, after the
			// base has loaded the items; with it off, Clear does the expiry instead.
			if (GlobalAppSettings.FeatureOptimizeManagersSynchronization) {
				CacheStoreUtilities.ExpireGroup(SystemUserConnectionInject.ApplicationCache, MetaDataContractCacheGroupName);
			}
			return result;
		}

		protected override void OnItemSaved(SchemaManagerItemAfterSaveEventArgs e) {
			base.OnItemSaved(e);
			// Drops only this item's package/schema key, so the next GetContractMetaDataFromCache
			// for it misses and returns default.
			this.RemoveContractMetaDataFromCache(e.UserConnection, e.Item.PackageUId, e.Item.UId);
		}

		protected override void SaveSchemaContent(ISchemaManagerItem<ProcessUserTaskSchema> item)
		{
			// With the new designer off, this override writes nothing, and the base implementation
			// is not called.
			if (UseNewProcessUserTaskSchemaDesigner) {
				// The schema provides the saving action, which WithSchemaContentSaver runs in the
				// context of the item's package.
				item.Instance.SaveUserDefinedCode(savingAction => {
					WithSchemaContentSaver(item.PackageUId, savingAction);
				});
			}
		}

		protected override ISchemaManagerItem<ProcessUserTaskSchema> CreateItem() {
			// The item is built without an explicit factory, so it creates its own
			// ProcessUserTaskInstanceFactory.
			return new ProcessUserTaskSchemaManagerItem(this);
		}

		protected override ProcessUserTaskSchema CreateSchemaInstance(ISchemaManagerItem schemaManagerItem,
			Assembly assembly) {
			// In the metadata branch the instance is looked up by the item's UId alone, and the
			// assembly argument is not used.
			return UseSchemaInstanceFromMetaData
				? FindInstanceFromMetaData(schemaManagerItem.UId)
				: base.CreateSchemaInstance(schemaManagerItem, assembly);
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Unlike the other helpers, the argument is attached before the method joins the schema.
		/// Its name "schemaElement" must match the identifier in SynchronizeParametersMethodBody.
		/// </summary>
		internal static void AddSynchronizeParametersMethod(ProcessUserTaskSchema schema) {
			SchemaMethod synchronizeParametersMethod = new SchemaMethod {
				UId = Guid.NewGuid(),
				Name = "SynchronizeParameters",
				CreatedInSchemaUId = schema.UId,
				ResultValueTypeName = "void",
				IsOverride = true,
				IsCustom = true,
				Body = SynchronizeParametersMethodBody
			};
			synchronizeParametersMethod.Arguments.Add(new SchemaMethodArgument {
				UId = Guid.NewGuid(),
				Name = "schemaElement",
				CreatedInSchemaUId = schema.UId,
				ValueTypeName = "ProcessSchemaUserTask"
			});
			schema.Methods.Add(synchronizeParametersMethod);
		}

		/// <summary>
		/// The generated body returns an empty dictionary and does not use either argument; the two
		/// arguments only fix the override's signature.
		/// </summary>
		internal static void AddGetResultParameterAllValuesMethod(ProcessUserTaskSchema schema) {
			SchemaMethod getResultParameterAllValuesMethod = new SchemaMethod() {
				UId = Guid.NewGuid(),
				Name = "GetResultParameterAllValues",
				CreatedInSchemaUId = schema.UId,
				ResultValueTypeName = "Dictionary<Guid, string>",
				IsOverride = true,
				IsCustom = true,
				Body = GetResultParameterAllValuesMethodBody
			};
			schema.Methods.Add(getResultParameterAllValuesMethod);
			getResultParameterAllValuesMethod.Arguments.Add(new SchemaMethodArgument {
				UId = Guid.NewGuid(),
				Name = "userConnection",
				CreatedInSchemaUId = schema.UId,
				ValueTypeName = "UserConnection",
				IsParams = false
			});
			getResultParameterAllValuesMethod.Arguments.Add(new SchemaMethodArgument {
				UId = Guid.NewGuid(),
				Name = "schemaUserTask",
				CreatedInSchemaUId = schema.UId,
				ValueTypeName = "ProcessSchemaUserTask",
				IsParams = false
			});
		}

		/// <summary>
		/// The argument names "userConnection" and "target" must match
		/// SynchronizeDynamicParametersMethodBody, which forwards both to the base method.
		/// </summary>
		internal static void AddSynchronizeDynamicParametersMethod(ProcessUserTaskSchema schema) {
			SchemaMethod synchronizeDynamicParametersMethod = new SchemaMethod {
				UId = Guid.NewGuid(),
				Name = "SynchronizeDynamicParameters",
				CreatedInSchemaUId = schema.UId,
				ResultValueTypeName = "void",
				IsOverride = true,
				IsCustom = true,
				Body = SynchronizeDynamicParametersMethodBody

			};
			synchronizeDynamicParametersMethod.Arguments.Add(new SchemaMethodArgument {
				UId = Guid.NewGuid(),
				Name = "userConnection",
				CreatedInSchemaUId = schema.UId,
				ValueTypeName = "UserConnection"
			});
			synchronizeDynamicParametersMethod.Arguments.Add(new SchemaMethodArgument {
				UId = Guid.NewGuid(),
				Name = "target",
				CreatedInSchemaUId = schema.UId,
				ValueTypeName = "ProcessUserTaskSchema"
			});
			schema.Methods.Add(synchronizeDynamicParametersMethod);
		}

		public override SchemaCodeGenerator<ProcessUserTaskSchema> GetGenerator(UserConnection userConnection) {
			return new ProcessUserTaskSchemaGenerator(userConnection, Namespace);
		}

		public override void Initialize(SchemaManagerProvider provider, SchemaManagerProviderConfigurationElement configuration) {
			base.Initialize(provider, configuration);
			// The flag is checked only once, here; if it is on, every WorkspaceAssemblyChanged
			// event runs ClearItems on this manager.
			if (GlobalAppSettings.FeatureReinitializeManagersOnWorkspaceAssemblyChanged) {
				Workspace.WorkspaceAssemblyChanged += ClearItems;
			}
		}

		public override void Clear()
		{
			base.Clear();
			// The counterpart of the check in InitializeItems: with optimization off, the contract
			// cache group is expired every time the manager is cleared.
			if (!GlobalAppSettings.FeatureOptimizeManagersSynchronization) {
				CacheStoreUtilities.ExpireGroup(SystemUserConnectionInject.ApplicationCache, MetaDataContractCacheGroupName);
			}
		}

		/// <summary>
		/// With the new designer on, four methods are added (CompleteExecuting, CancelExecuting,
		/// GetExecutionData, GetNotificationData); with it off, seven are added, including
		/// GetResultParameterAllValues and both synchronization methods. Existing methods are not
		/// checked, so a second call adds duplicates with new UIds.
		/// </summary>
		public virtual void AddDefaultMethods(ProcessUserTaskSchema schema) {
			if (!UseNewProcessUserTaskSchemaDesigner) {
				AddGetResultParameterAllValuesMethod(schema);
			}
			AddCompleteExecutingMethod(schema);
			AddCancelExecutingMethod(schema);
			AddGetExutionData(schema);
			if (!UseNewProcessUserTaskSchemaDesigner) {
				AddSynchronizeDynamicParametersMethod(schema);
				AddSynchronizeParametersMethod(schema);
			}
			AddGetNotificationData(schema);
		}

		#endregion

		internal static string SynchronizeParametersMethodBody { get; } = "base.SynchronizeParameters(schemaElement);";

		internal static string GetResultParameterAllValuesMethodBody { get; } = "return new Dictionary<Guid, string>();";

		internal static string SynchronizeDynamicParametersMethodBody { get; } = "base.SynchronizeDynamicParameters(userConnection, target);";

		/// <summary>
		/// The same name is used as the cache group that GetCacheStore scopes to and as the group
		/// expired in InitializeItems and Clear.
		/// </summary>
		public string MetaDataContractCacheGroupName { get; } = "UserTaskMetaDataContract";

		/// <summary>
		/// Both placeholders receive Guids formatted with "N", 32 hex digits without hyphens, so a
		/// key looks like "pkg:" followed by 32 digits, then "_uid:" and 32 more.
		/// </summary>
		public string MetaDataContractCacheNameTemplate { get; } = "pkg:{0}_uid:{1}";

	}

	#endregion

	#region Class: ProcessUserTaskSchemaManagerExtension

	public static class ProcessUserTaskSchemaManagerExtension
	{

		#region Methods: Private

		private static ICacheStore GetCacheStore(this ProcessUserTaskSchemaManager source, UserConnection userConnection) {
			// Every operation works on a store scoped by MetaDataContractCacheGroupName within the
			// connection's workspace cache.
			return userConnection.WorkspaceCache.WithLocalCaching(source.MetaDataContractCacheGroupName);
		}
		
		private static string GetCacheKey(this ProcessUserTaskSchemaManager source, Guid packageUId, Guid schemaUId) {
			return string.Format(source.MetaDataContractCacheNameTemplate, packageUId.ToString("N"), schemaUId.ToString("N"));
		}
		
		private static DataContractJsonSerializer GetDataContractJsonSerializer<T>() {
			// UseSimpleDictionaryFormat reads a dictionary from a plain JSON object such as
			// {"a":1} instead of from an array of Key/Value entries.
			return new DataContractJsonSerializer(typeof(T),
			new DataContractJsonSerializerSettings {
				UseSimpleDictionaryFormat = true
			});
		}


		#endregion

		#region Methods: Public

		public static void AddContractMetaDataToCache(this ProcessUserTaskSchemaManager source, UserConnection userConnection,
			Guid packageUId, Guid schemaUId, object contract) {
			var cacheKey = GetCacheKey(source, packageUId, schemaUId);
			// The value is written with Json.NET but read back with DataContractJsonSerializer, so
			// T must be readable from the JSON that Json.NET produces for the stored object.
			var storeValue = Newtonsoft.Json.JsonConvert.SerializeObject(contract);
			GetCacheStore(source, userConnection)[cacheKey] = storeValue;
		}

		public static T GetContractMetaDataFromCache<T>(this ProcessUserTaskSchemaManager source, UserConnection userConnection,
			Guid packageUId, Guid schemaUId) {
			var cacheKey = GetCacheKey(source, packageUId, schemaUId);
			var storeValue = GetCacheStore(source, userConnection).GetValue<string>(cacheKey);
			// A missing key yields default(T), which is null for reference types; callers must
			// handle that case rather than expect an exception.
			if (storeValue == null)
			{
				return default(T);
			}
			var serializer = GetDataContractJsonSerializer<T>();
			T result;
			// The string is encoded to UTF-8 bytes because DataContractJsonSerializer reads from a
			// stream, not from a string.
			using var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(storeValue));
			result = (T)serializer.ReadObject(memoryStream);
			return result;
		}

		public static void RemoveContractMetaDataFromCache(this ProcessUserTaskSchemaManager source, UserConnection userConnection,
			Guid packageUId, Guid schemaUId) {
			var cacheKey = GetCacheKey(source, packageUId, schemaUId);
			GetCacheStore(source, userConnection).Remove(cacheKey);
		}

		public static void ClearContractMetaDataCache(this ProcessUserTaskSchemaManager source, UserConnection userConnection) {
			// Removes one key per item currently known to the manager; keys for schemas no longer
			// in GetItems are left as they are.
			foreach (var item in source.GetItems()) {
				source.RemoveContractMetaDataFromCache(userConnection, item.PackageUId, item.UId);
			}
		}

		#endregion

	}

	#endregion

}
