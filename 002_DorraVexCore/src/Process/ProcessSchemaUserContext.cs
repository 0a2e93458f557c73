/*
 * Holds a user context of a process schema: the client unit schema UId it refers to and a
 * parameter collection, kept in metadata under the IA1 and IA2 keys. UserContextCollection keeps
 * contexts by unique name, giving each inserted item the collection's parent schema and, when
 * missing, its creation and modification schema UId. The static ForceGetUserContextItems reads
 * every context element that has a client unit schema from the database into UserContextItem
 * records. It keeps them in the application cache and guards the read with a lock and a second
 * cache check.
 */
using System;
using System.Collections.Generic;
using DorraVex.Common;
using DorraVex.Core.Store;
using DorraVex.Core.DB;

namespace DorraVex.Core.Process
{
	#region Class: ProcessSchemaUserContext

	public class ProcessSchemaUserContext : MetaItem
	{
		#region Constants: Private

		private const string ClientUnitSchemaUIdPropertyName = "IA1";

		private const string ParametersPropertyName = "IA2";

		private const string UserContextParametersName = "UserContextParameters";

		private const string ProcessUserContextItemsCacheKey = "ProcessUserContextItems";

		/// <summary>
		/// Built on the first call of GetContextElementSelect with that caller's connection, then
		/// reused for every later call; it is also the lock object in ForceGetUserContextItems.
		/// </summary>
		private static Select _contextElementSelect;
		#endregion

		#region  Fields: Private

		private ProcessSchemaParameterCollection _parameters;

		private ProcessSchema _processSchema;
		#endregion

		#region Constructors: Public

		public ProcessSchemaUserContext() {
		}

		/// <summary>
		/// Copies the client unit UId and a clone of each parameter of the source.
		/// </summary>
		public ProcessSchemaUserContext(ProcessSchemaUserContext source) : base(source) {
			ClientUnitSchemaUId = source.ClientUnitSchemaUId;
			foreach (ProcessSchemaParameter parameter in source.Parameters) {
				Parameters.Add((ProcessSchemaParameter)parameter.Clone());
			}
		}
		#endregion

		#region Properties: Public

		[MetaTypeProperty("{EF0AFB01-E716-490D-BFC6-C9105B26F221}")]
		public Guid ClientUnitSchemaUId {
			get;
			set;
		}

		[MetaTypeProperty("{F580BC02-4542-4C44-95C4-77CEE6FEFE0B}")]
		public ProcessSchemaParameterCollection Parameters {
			// Created on first access with ProcessSchema as parent, so the parent schema should be
			// set before the parameters are first touched.
			get {
				return _parameters ?? (_parameters = new ProcessSchemaParameterCollection
					{ ParentMetaSchema = ProcessSchema });
			}
		}
	
		public ProcessSchema ProcessSchema {
			// A parent of another type makes the cast throw InvalidCastException; a null parent is
			// not cached, so the cast is retried on the next read.
			get {
				return _processSchema ?? (_processSchema = (ProcessSchema)ParentMetaSchema);
			}
		}
		#endregion
		
		#region Methods: Private

		private static Select GetContextElementSelect(UserConnection userConnection) {
			return _contextElementSelect ?? (_contextElementSelect =
				(Select)new DorraVex.Core.DB.Select(userConnection)
					.Column("Id")
					.Column("Name")
					.Column("ClientUnitSchemaUId")
					.Column("IsDefault")
					.From("ContextElement")
					.Where("ClientUnitSchemaUId").Not().IsNull());
		}

		/// <summary>
		/// A missing entry returns false with a null list; a present entry is cast to
		/// List&lt;UserContextItem&gt;, which throws if another type was stored under the key.
		/// </summary>
		private static bool TryGetUserContextItemsFromCache(UserConnection userConnection, out List<UserContextItem> userContextItems) {
			var userContextItemsCache = userConnection.ApplicationCache.WithLocalCaching()[ProcessUserContextItemsCacheKey];
			if (userContextItemsCache != null) {
				userContextItems = (List<UserContextItem>)userContextItemsCache;
				return true;
			}
			userContextItems = null;
			return false;
		}
		
		private static void SetUserContextItemsToCache(UserConnection userConnection, List<UserContextItem> userContextItems) {
			userConnection.ApplicationCache.WithLocalCaching().SetOrRemoveValue(ProcessUserContextItemsCacheKey, userContextItems);
		}
		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case ClientUnitSchemaUIdPropertyName:
					ClientUnitSchemaUId = reader.GetGuidValue();
					break;
				case ParametersPropertyName:
					reader.ReadInto();
					Parameters.ReadMetaData(reader);
					reader.ReadOut();
					break;
			}
		}

		/// <summary>
		/// Each caption path joins the group name, UserContextParameters, this context's name and
		/// the parameter name with dots, e.g. group G, context Ctx and parameter P give
		/// G.UserContextParameters.Ctx.P.
		/// </summary>
		protected internal void InitializeLocalizableValues(IResourceStorage storage,
			string resourceManagerName, string resourceGroupName) {
			foreach (ProcessSchemaParameter parameter in Parameters) {
				string parentCaptionPath = StringUtilities.ConcatIfNotEmpty(
					new[] { resourceGroupName, UserContextParametersName, Name, parameter.Name }, ".");
				parameter.InitializeLocalizableValues(storage, resourceManagerName, parentCaptionPath);
			}
		}

		protected internal void GetLocalizableValues(ICollection<LocalizableValue> values) {
			foreach (ProcessSchemaParameter parameter in Parameters) {
				parameter.GetLocalizableValues(values);
			}
		}

		protected internal void LoadLocalizableValues() {
			foreach (ProcessSchemaParameter parameter in Parameters) {
				parameter.LoadLocalizableValues();
			}
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// Checks the cache before the lock and again inside it, so callers that miss at the same
		/// time make only one database read; the others find the list the first caller stored.
		/// </summary>
		public static List<UserContextItem> ForceGetUserContextItems(UserConnection userConnection) {
			if (userConnection == null) {
				throw new ArgumentNullException(nameof(userConnection));
			}
			
			if (TryGetUserContextItemsFromCache(userConnection, out var userContextItems)) {
				return userContextItems;
			}
			
			var contextSelect = GetContextElementSelect(userConnection);
			lock (contextSelect) {
				if (TryGetUserContextItemsFromCache(userConnection, out userContextItems)) {
					return userContextItems;
				}
				userContextItems = new List<UserContextItem>();
				// The connection and reader are disposed once the loop ends, before the list goes
				// to the cache.
				using (var dbExecutor = userConnection.EnsureDBConnection()) {
					using (var dbDataReader = contextSelect.ExecuteReader(dbExecutor)) {
						while (dbDataReader.Read()) {
							userContextItems.Add(new UserContextItem() {
								Id = dbDataReader.GetColumnValue<Guid>("Id"),
								Name = dbDataReader.GetColumnValue<string>("Name"),
								ClientUnitSchemaUId = dbDataReader.GetColumnValue<Guid>("ClientUnitSchemaUId"), 
								IsDefault = dbDataReader.GetColumnValue<bool>("IsDefault")
							});
						}
					}
				}
				SetUserContextItemsToCache(userConnection, userContextItems);
			}
			return userContextItems;
		}

		/// <summary>
		/// The UId is written with Guid.Empty as default, then the parameters as a nested
		/// collection under IA2, the key ApplyMetaDataValue steps into.
		/// </summary>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(ClientUnitSchemaUIdPropertyName, ClientUnitSchemaUId, Guid.Empty);
			writer.WriteStartCollection(ParametersPropertyName);
			Parameters.WriteMetaData(writer);
			writer.WriteFinishCollection();
		}
		
		public override object Clone() {
			return new ProcessSchemaUserContext(this);
		}
		#endregion
	}

	#endregion

	[MetaType("{C61C48D2-CC7F-4DED-9A7A-92B3291FF655}")]
	public class UserContextCollection : UniqueNameMetaItemCollection<ProcessSchemaUserContext>, ICloneable
	{
		#region Constructors: Public

		public UserContextCollection() {
		}

		/// <summary>
		/// The parent is set before adding, so InsertItem gives copies that have no parent this
		/// collection's parent schema.
		/// </summary>
		public UserContextCollection(UserContextCollection source) {
			ParentMetaSchema = source.ParentMetaSchema;
			foreach (ProcessSchemaUserContext processSchemaUserContext in source) {
				Add(new ProcessSchemaUserContext(processSchemaUserContext));
			}
		}
		#endregion

		#region Methods: Protected

		/// <summary>
		/// Sets the parent schema only for an item without one, and stamps creation and
		/// modification with the parent schema's UId only when CreatedInSchemaUId is empty; that
		/// stamping needs a non-null ParentMetaSchema.
		/// </summary>
		protected override void InsertItem(int index, ProcessSchemaUserContext item) {
			if (item.ParentMetaSchema == null) {
				item.ParentMetaSchema = ParentMetaSchema;
			}
			if (GuidUtilities.IsEmpty(item.CreatedInSchemaUId)) {
				item.CreatedInSchemaUId = item.ModifiedInSchemaUId = ParentMetaSchema.UId;
			}
			base.InsertItem(index, item);
		}

		/// <summary>
		/// The item is detached from its parent schema only after it has left the collection.
		/// </summary>
		protected override void RemoveItem(int index) {
			ProcessSchemaUserContext item = this[index];
			base.RemoveItem(index);
			item.ParentMetaSchema = null;
		}
		#endregion
		
		#region Methods: Public

		/// <summary>
		/// New items start with this collection's parent schema.
		/// </summary>
		public override ProcessSchemaUserContext CreateItem() {
			return new ProcessSchemaUserContext {
				ParentMetaSchema = ParentMetaSchema
			};
		}

		public object Clone() {
			return new UserContextCollection(this);
		}

		#endregion

	}
	

	#region Class: UserContextItem

	/// <summary>
	/// One record per ContextElement row read by ForceGetUserContextItems, marked serializable.
	/// </summary>
	[Serializable]
	public class UserContextItem
	{
		#region Properties: Public

		public Guid Id {
			get;
			set;
		}

		public string Name {
			get;
			set;
		}

		public Guid ClientUnitSchemaUId {
			get;
			set;
		}

		public bool IsDefault {
			get;
			set;
		}

		#endregion
		
	}

	#endregion
}
