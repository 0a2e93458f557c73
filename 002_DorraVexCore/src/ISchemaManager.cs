/*
 * Declares the contracts for schema managers and their items. Initialize takes a provider and its
 * configuration element. An ISchemaManager keeps ISchemaManagerItem entries that it can add,
 * remove, design, move and refresh. It raises before and after events for add, remove and save,
 * plus a general Changed event. Items carry package, parent, assembly and property data, and the
 * generic item form binds an item to a typed schema implementing ISchemaManagerSchema.
 * ISchemaManagerProvider hands out managers by name or type, and ISchemaManagerMonitor receives
 * changes keyed by manager name.
 */
using System;
using System.IO;
using System.Reflection;

namespace DorraVex.Core
{
	using System.Collections.Generic;
	using DorraVex.Common;
	using Core.Configuration;
	using System.Collections.ObjectModel;
	using DorraVex.Core.Process;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Packages;
	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// Extends IManager with schema-specific design copies, metadata streams and source generation.
	/// Most members that touch storage or session data take a UserConnection argument.
	/// </summary>
	public interface ISchemaManager : IManager
	{

		AppConnection AppConnection { get; }
		string ItemName { get; }
		string ItemCaption { get; }
		string ResourceManagerName { get; }
		IEnumerable<string> CompileDependencies { get; }


		/// <summary>
		/// The six item events pair before and after phases for add, remove and save, and each has
		/// its own event-args type. Changed uses the plain EventHandler.
		/// </summary>
		event EventHandler<SchemaManagerItemBeforeAddEventArgs> ItemAdding;
		event EventHandler<SchemaManagerItemAfterAddEventArgs> ItemAdded;
		event EventHandler<SchemaManagerItemBeforeRemoveEventArgs> ItemRemoving;
		event EventHandler<SchemaManagerItemAfterRemoveEventArgs> ItemRemoved;
		event EventHandler<SchemaManagerItemBeforeSaveEventArgs> ItemSaving;
		event EventHandler<SchemaManagerItemAfterSaveEventArgs> ItemSaved;
		event EventHandler Changed;


		void Initialize(SchemaManagerProvider provider,
			SchemaManagerProviderConfigurationElement configuration);


		void SetProvider(SchemaManagerProvider schemaManagerProvider);
		void RefreshItems();
		/// <summary>
		/// AddSchema takes a localizable caption and description plus a parent UId, and returns the
		/// new item.
		/// </summary>
		ISchemaManagerItem AddSchema(Guid uid, string name, LocalizableString caption, LocalizableString description,
			Guid parentUId);
		/// <summary>
		/// RemoveSchema returns a Guid, while RemoveItemByUId and RemoveItemByName return nothing.
		/// RemoveItemByName needs a package UId as well as the name.
		/// </summary>
		Guid RemoveSchema(Guid schemaId, UserConnection userConnection);
		void RemoveItemByUId(Guid uid, UserConnection userConnection);
		void RemoveItemByName(Guid packageUId, string name, UserConnection userConnection);
		/// <summary>
		/// The two CreateSchema overloads differ: one takes a fromMetaData flag, the other an
		/// explicit uid and an addToDesignItems flag.
		/// </summary>
		ISchemaManagerItem CreateSchema(string name, ISchemaManagerItem baseSchema, UserConnection userConnection, bool fromMetaData);
		ISchemaManagerItem CreateSchema(string name, ISchemaManagerItem baseSchema, UserConnection userConnection, Guid uid, bool addToDesignItems);
		/// <summary>
		/// Design members take a UserConnection. The Save...InSessionData methods further down
		/// record the designed item, folder id, item id and package UId for that connection.
		/// </summary>
		ISchemaManagerItem DesignSchema(UserConnection userConnection, Guid realUId);
		ISchemaManagerItem CreateDesignSchema(UserConnection userConnection, Guid parentSchemaUId, Guid packageUId, bool extendParent);
		void FillSourceCollection(Collection<ISchemaManagerItem> compileCollection, Guid uid);
		IManagerItemInstance InitializeSchema(ISchemaManagerItem schemaManagerItem, Assembly assembly);
		Guid GetDefSchemaUId();
		string GenerateItemUniqueName(string prefix);
		string GenerateItemUniqueCaption(string prefix);
		ISchemaManagerItem DesignItem(UserConnection userConnection, Guid uid);
		ISchemaManagerItem DesignItemInCustomPackage(UserConnection userConnection, Guid uid);
		Guid GetItemIdByUId(Guid itemUId);
		/// <summary>
		/// Metadata comes back as a Stream or a string, in raw and readable forms. The readable
		/// overloads accept a schema id, UId or MetaSchema, and some add lower-camel-case and
		/// JSON-format flags.
		/// </summary>
		Stream GetSchemaMetaData(Guid schemaUId, UserConnection userConnection);
		Stream GetReadableSchemaMetaData(Guid schemaId, UserConnection userConnection);
		Stream GetReadableSchemaMetaData(MetaSchema schema, UserConnection userConnection);
		Stream GetReadableSchemaMetaData(MetaSchema schema, UserConnection userConnection, bool toLowerCamelCase);
		string GetReadableSchemaMetaDataText(MetaSchema schema, UserConnection userConnection, bool toLowerCamelCase, bool formatJson);
		ProcessSchemaGenerator GetProcessSchemaGenerator(UserConnection userConnection);
		/// <summary>
		/// SaveSchemaSources returns bool, and GetSchemaSources reports problems through an out
		/// errorMessage.
		/// </summary>
		bool SaveSchemaSources(EntityCollection sources);
		EntityCollection GetSchemaSources(Guid uid, Guid schemaInSolutionUId, UserConnection userConnection, out string errorMessage);
		bool InitializeItem(Guid itemUId);
		ISchemaManagerItem FindDesignItem(UserConnection userConnection, Guid uid);
		ISchemaManagerItem GetDesignItem(UserConnection userConnection, Guid uid);
		void SaveDesignedItemInSessionData(UserConnection userConnection, MetaSchema designedItem, Guid designedItemId);
		void SaveDesignedItemFolderIdInSessionData(UserConnection userConnection, Guid designedItemId, Guid designedItemFolderId);
		void SaveDesignedItemIdInSessionData(UserConnection userConnection, Guid uid, Guid designedItemId);
		void SaveDesignedItemPackageUIdInSessionData(UserConnection userConnection, Guid uid, Guid packageId);
		/// <summary>
		/// GenerateSchemaSources and TryGenerateSchemaSources share a signature; only the Try form
		/// returns a bool.
		/// </summary>
		void GenerateSchemaSources(Guid sysSchemaId, ISchemaManagerItem schemaManagerItem, UserConnection userConnection);
		bool TryGenerateSchemaSources(Guid sysSchemaId, ISchemaManagerItem schemaManagerItem, UserConnection userConnection);
		/// <summary>
		/// GetItemFromMetaData has overloads with and without a package UId.
		/// </summary>
		ISchemaManagerItem GetItemFromMetaData(Guid sysSchemaUId, UserConnection userConnection);
		ISchemaManagerItem GetItemFromMetaData(Guid sysSchemaUId, Guid sysPackageUId, UserConnection userConnection);
		void SaveSchemaMetaData(ISchemaManagerItem schemaManagerItem, Guid schemaId, UserConnection userConnection);
		void ActualizeItemDescriptor(ISchemaManagerItem item);
		string GetHash();
		bool IsInheritedFrom(Guid schemaUId, Guid parentUId);
		void CheckUserPropertyRights(UserConnection userConnection);
		/// <summary>
		/// MoveSchemas takes several schema UIds and MoveSchema a single one; both move toward one
		/// target package.
		/// </summary>
		void MoveSchemas(IEnumerable<Guid> schemaUIds, Guid targetPackageUId);
		void MoveSchema(Guid schemaUId, Guid targetPackageUId);
		string GetSchemaMetaDataText(Guid schemaUId, UserConnection userConnection);
		string GetReadableSchemaMetaDataText(Guid schemaUId, UserConnection userConnection);
		void SaveSchemaPackageDifference(UserConnection userConnection, PackageElementInfo schemaInfo, string packageDifferenceValue);
	}

	/// <summary>
	/// Describes one schema entry. It holds the owning manager name, parent, package and position,
	/// an assembly with a reference count, a descriptor, extra and user properties, timestamps and
	/// a checksum.
	/// </summary>
	public interface ISchemaManagerItem : IManagerItem
	{
		UserConnection UserConnection { get; set; }
		bool IsInstanceInitialized { get; }
		string TypeName { get; }
		string ManagerName { get; set; }
		Guid ParentUId { get; set; }
		Guid UserId { get; set; }
		Guid FolderId { get; set; }
		bool IsCoreSchema { get; set; }
		/// <summary>
		/// ReferenceSchemaUIds is get-only and maps each referenced schema UId to a string.
		/// </summary>
		Dictionary<Guid, string> ReferenceSchemaUIds { get; }

		ExtraPropertyCollection ExtraProperties { get; }
		UserPropertyCollection UserProperties { get; }

		Assembly Assembly { get; set; }
		int AssemblyRefCount { get; }

		LocalizableString Description { get; set; }
		/// <summary>
		/// Obsolete makes the compiler warn wherever SysSchemaInSolutionId is used.
		/// </summary>
		[Obsolete]
		Guid SysSchemaInSolutionId { get; set; }
		bool ExtendParent { get; set; }
		Guid PackageUId { get; set; }
		string PackageName { get; set; }
		int PackagePosition { get; set; }
		SchemaManagerItemDescriptor Descriptor { get; set; }
		Guid RealParentItemUId { get; set; }
		bool DenyExtending { get; set; }
		bool IsStaticContentNotGenerated { get; set; }
		DateTime ModifiedOn { get; set; }
		DateTime ResourceModifiedOn { get; set; }
		string Checksum { get; set; }

		string GetHash();
		void Invalidate();		/// <summary>
		/// Sets the caption of the culture.
		/// </summary>
		void SetCaptionValue(System.Globalization.CultureInfo culture, string value);
	}

	/// <summary>
	/// Binds an item to a typed instance. TSchemaManagerSchema must derive from Schema and
	/// implement ISchemaManagerSchema of itself, IManagerItemInstance and ICloneable. The item is
	/// cloneable too.
	/// </summary>
	public interface ISchemaManagerItem<TSchemaManagerSchema> : ISchemaManagerItem, IManagerItem,
		IManagerItem<TSchemaManagerSchema>, ICloneable
		where TSchemaManagerSchema : Schema, ISchemaManagerSchema<TSchemaManagerSchema>, IManagerItemInstance, ICloneable
	{
		/// <summary>
		/// ForceGetInstance returns the typed instance, and the Assign overloads accept either
		/// another typed item or a schema.
		/// </summary>
		TSchemaManagerSchema ForceGetInstance();

		void Assign(ISchemaManagerItem<TSchemaManagerSchema> source);
		void Assign(TSchemaManagerSchema source);

		void AssignExtraProperties(ExtraPropertyCollection source);
		void AssignUserProperties(UserPropertyCollection source);

		void DropInstance();
		object CloneShallow();

		/// <summary>
		/// The property helpers take an expression tree selecting a schema property, such as s
		/// =&gt; s.Name. FindPropertyValue's defaultValue is default(TValue) when it is omitted.
		/// </summary>
		void SetPropertyValue<TValue>(System.Linq.Expressions.Expression<Func<TSchemaManagerSchema, TValue>> propertyExpression,
			TValue value);

		TValue GetPropertyValue<TValue>(
			System.Linq.Expressions.Expression<Func<TSchemaManagerSchema, TValue>> propertyExpression);

		TValue FindPropertyValue<TValue>(
			System.Linq.Expressions.Expression<Func<TSchemaManagerSchema, TValue>> propertyExpression, TValue defaultValue = default);
	}

	/// <summary>
	/// ISchemaManagerMonitor receives change notifications as a manager name plus event args.
	/// </summary>
	public interface ISchemaManagerMonitor
	{
		void OnChanged(string managerName, EventArgs eventArgs);
	}

	/// <summary>
	/// ISchemaManagerProvider is internal. It lists manager names, returns a manager by name or
	/// generic type, and refreshes one manager or clears a cache.
	/// </summary>
	internal interface ISchemaManagerProvider
	{
		IEnumerable<string> ManagerNames { get; }
		ISchemaManager GetManager(string managerName);
		T GetManager<T>();
		void RefreshManager(string managerName);
		void ClearCache();
	}

	/// <summary>
	/// The self-referencing constraint lets ParentSchema and AssignParentSchema use the concrete
	/// schema type rather than the interface.
	/// </summary>
	public interface ISchemaManagerSchema<TSchemaManagerSchema>
		where TSchemaManagerSchema : ISchemaManagerSchema<TSchemaManagerSchema>, IManagerItemInstance
	{
		Guid UId { get; set; }
		string Name { get; set; }
		bool IsCoreSchema { get; set; }
		LocalizableString Caption { get; set; }
		LocalizableString Description { get; set; }
		Guid ParentSchemaUId { get; set; }
		TSchemaManagerSchema ParentSchema { get; set; }
		IResourceManager ResourceManager { get; set; }
		Collection<Guid> ReferenceSchemaUIds { get; }

		void InitializePrimaryInfo();
		void SetDefInheritance();
		bool AssignParentSchema(TSchemaManagerSchema parentSchema);
		void InitializeLocalizableValues(string resourceManagerName, string resourceGroupName);
		void InitializeLocalizableValues(string resourceManagerName);
		/// <summary>
		/// GetLocalizableValues takes a caller-owned collection instead of returning one, and one
		/// overload adds an includeInherited flag.
		/// </summary>
		void GetLocalizableValues(ICollection<LocalizableValue> values);
		void GetLocalizableValues(ICollection<LocalizableValue> values, bool includeInherited);
	}

	/// <summary>
	/// ISchemaMethod pairs a method body and name with its UId and a UseFlowEngineScriptVersion
	/// flag.
	/// </summary>
	public interface ISchemaMethod
	{
		string Body { get; set; }
		bool UseFlowEngineScriptVersion { get; set; }
		string Name { get; set; }
		Guid UId { get; set; }
	}
}
