/*
 * Keeps the runtime state of process instances in database tables: the process rows, their element
 * rows, the serialized parameter values, the items of collection parameters, the record-change
 * listeners, the intermediate events and the links between processes and entities. Writes are
 * Insert, Update and Delete queries built on the stored UserConnection and run through the base
 * Execute, which takes a given executor or makes a new one per query. Reads go through the base
 * Read, which hands each row to a lambda that fills a local result. Deleting a process removes its
 * dependent rows before its own row, and ForceDeleteProcessData repeats this down the subprocess
 * tree.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Common.Json;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process.Models;
	using DorraVex.Core.Store;
	using ProcessListener = DorraVex.Core.Configuration.ProcessListener;

	#region Class: ProcessDataStorage

	/// <summary>
	/// Stores the process and element data, the parameter values and collections, the listeners and the
	/// intermediate events of the process instances in SysProcessData, SysProcessElementData, SysPrcParameterData,
	/// SysPrcCollectionStore, SysEntityCommonPrcEl and SysProcessIntermediateEvent.
	/// </summary>
	internal class ProcessDataStorage : ProcessDBStorage, IProcessDataStorage, IProcessEntityDataStorage
	{

		#region Constants: Private

		/// <summary>
		/// Names of the tables this storage owns; the joined SysSchema, SysProcessElementToDo,
		/// Contact and SysAdminUnit tables are named inline where they are used.
		/// </summary>
		private const string ProcessDataTableName = "SysProcessData";
		private const string ElementDataTableName = "SysProcessElementData";
		private const string ParameterDataTableName = "SysPrcParameterData";
		private const string CollectionTableName = "SysPrcCollectionStore";
		private const string ListenerTableName = "SysEntityCommonPrcEl";
		private const string IntermediateEventTableName = "SysProcessIntermediateEvent";
		private const string ProcessEntityTableName = "SysProcessEntity";

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Creates the storage that builds its queries with the connection and runs them on the executors of the
		/// factory.
		/// </summary>
		public ProcessDataStorage(UserConnection userConnection, DBExecutorFactory dbExecutorFactory)
			: base(userConnection, dbExecutorFactory) {
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Types the parameter as Binary; Register and InsertCollectionItem pass their byte arrays
		/// through here as they are, null arrays included.
		/// </summary>
		private static QueryColumnExpression BinaryParameter(byte[] value) => Column.Parameter(value, "Binary");

		/// <summary>
		/// Fills the columns shared by process rows and element rows, so every select that feeds it
		/// must include these nine columns; both CreateProcessDataSelect and the element select in
		/// GetProcessElementsData do. StatusId is mapped back with ProcessStatusIds.GetStatus, the
		/// inverse of the GetId call used on every write.
		/// </summary>
		private static void ReadBaseData(IDataReader reader, BaseProcessData data) {
			data.Id = reader.GetColumnValue<Guid>("Id");
			data.CreatedById = reader.GetColumnValue<Guid>("CreatedById");
			data.CreatedOn = reader.GetColumnValue<DateTime>("CreatedOn");
			data.ModifiedById = reader.GetColumnValue<Guid>("ModifiedById");
			data.ModifiedOn = reader.GetColumnValue<DateTime>("ModifiedOn");
			data.SchemaElementUId = reader.GetColumnValue<Guid>("SchemaElementUId");
			data.Status = ProcessStatusIds.GetStatus(reader.GetColumnValue<Guid>("StatusId"));
			data.OwnerId = reader.GetColumnValue<Guid>("OwnerId");
			data.PropertiesData = ReadBytes(reader, "PropertiesData");
		}

		/// <summary>
		/// Returns the column list without a filter; callers append their own Where. The list must
		/// cover every column read by ReadProcessData and ReadBaseData, or those reads fail on the
		/// missing column.
		/// </summary>
		private Select CreateProcessDataSelect() {
			return new Select(UserConnection)
				.Column("Id").Column("CreatedById").Column("CreatedOn").Column("ModifiedById").Column("ModifiedOn")
				.Column("SchemaElementUId").Column("StatusId").Column("OwnerId").Column("PropertiesData")
				.Column("SysSchemaId").Column("ParentId").Column("ManagerName").Column("FlowVisitor")
				.Column("StorageModes")
				.From(ProcessDataTableName);
		}

		/// <summary>
		/// StorageModes is stored as an int by Register and Update, so it is cast back to the enum
		/// here.
		/// </summary>
		private static ProcessData ReadProcessData(IDataReader reader) {
			var data = new ProcessData {
				SchemaId = reader.GetColumnValue<Guid>("SysSchemaId"),
				ParentId = reader.GetColumnValue<Guid>("ParentId"),
				ManagerName = reader.GetColumnValue<string>("ManagerName"),
				FlowVisitor = ReadBytes(reader, "FlowVisitor"),
				StorageModes = (ProcessDataStorageModes)reader.GetColumnValue<int>("StorageModes")
			};
			ReadBaseData(reader, data);
			return data;
		}

		/// <summary>
		/// Finds only the direct children of the process; ForceDeleteProcessData reaches deeper
		/// levels by calling itself on each child.
		/// </summary>
		private IList<Guid> GetSubProcessIds(Guid processId) {
			var ids = new List<Guid>();
			Select select = new Select(UserConnection).Column("Id").From(ProcessDataTableName)
				.Where("ParentId").IsEqual(Column.Parameter(processId)) as Select;
			Read(select, reader => ids.Add(reader.GetColumnValue<Guid>("Id")));
			return ids;
		}

		/// <summary>
		/// Returns Guid.Empty when no row has this Id; GetElementCompletionInfo stops its walk up
		/// the tree on that value.
		/// </summary>
		private Guid GetParentProcessId(Guid processId) {
			Guid parentId = Guid.Empty;
			Select select = new Select(UserConnection).Column("ParentId").From(ProcessDataTableName)
				.Where("Id").IsEqual(Column.Parameter(processId)) as Select;
			Read(select, reader => parentId = reader.GetColumnValue<Guid>("ParentId"));
			return parentId;
		}

		/// <summary>
		/// A subquery of the element Ids of one process, used in the In conditions of
		/// DeleteProcessData so that rows keyed by element are found without loading the ids first.
		/// </summary>
		private Select CreateProcessElementIdsSelect(Guid processId) {
			return new Select(UserConnection).Column("Id").From(ElementDataTableName)
				.Where("SysProcessId").IsEqual(Column.Parameter(processId)) as Select;
		}

		/// <summary>
		/// Picks the tag stored in the ValueType column, which later selects the branch of
		/// DeserializeParameterValue. Null maps to None, and a boxed enum matches the Enum case,
		/// not int. Any type not listed throws; because SaveParameterData calls this before its
		/// delete, the stored row of that parameter stays as it was, though parameters handled
		/// earlier in the same loop are already saved.
		/// </summary>
		private ParameterValueType GetParameterValueType(object value) {
			switch (value) {
				case null: return ParameterValueType.None;
				case string _: return ParameterValueType.String;
				case int _: return ParameterValueType.Integer;
				case Guid _: return ParameterValueType.Guid;
				case Enum _: return ParameterValueType.Enum;
				case bool _: return ParameterValueType.Boolean;
				case decimal _: return ParameterValueType.Decimal;
				case DateTime _: return ParameterValueType.DateTime;
				case double _: return ParameterValueType.Double;
				case LocalizableString _: return ParameterValueType.LocalizableString;
				case CollectionMetadata _: return ParameterValueType.CollectionMetadata;
				case ISerializableObject _: return ParameterValueType.SerializableObject;
				case byte[] _: return ParameterValueType.ByteArray;
				default: throw new UnsupportedTypeException(value.GetType());
			}
		}

		/// <summary>
		/// Turns a value into the bytes of the Value column. None gives null and a byte array is
		/// kept as is. An enum is stored as its type's assembly-qualified name, a bar and its name,
		/// so a value Red of type Color becomes the UTF-8 bytes of "Color's qualified name|Red".
		/// Collection metadata becomes a three-element JSON array of type names, value names and
		/// context id (Guid.Empty when Header is null). Strings, numbers, Guids, booleans and dates
		/// fall to plain JSON.
		/// </summary>
		private static byte[] SerializeParameterValue(ParameterValueType valueType, object value) {
			switch (valueType) {
				case ParameterValueType.None: return null;
				case ParameterValueType.ByteArray: return (byte[])value;
				case ParameterValueType.SerializableObject:
					return Encoding.UTF8.GetBytes(BaseSerializableObjectUtilities.SerializeToJson((ISerializableObject)value));
				case ParameterValueType.LocalizableString: return Encoding.UTF8.GetBytes(value.ToString());
				case ParameterValueType.Enum:
					return Encoding.UTF8.GetBytes(value.GetType().AssemblyQualifiedName + "|" + value);
				case ParameterValueType.CollectionMetadata:
					var metadata = (CollectionMetadata)value;
					return Encoding.UTF8.GetBytes(Json.Serialize(new object[] {
						metadata.Types.Select(type => type.AssemblyQualifiedName), metadata.ValueNames,
						metadata.Header?.ContextId ?? Guid.Empty
					}));
				default: return Encoding.UTF8.GetBytes(Json.Serialize(value));
			}
		}

		/// <summary>
		/// Reverses SerializeParameterValue by the stored tag; null bytes return null before the
		/// switch, whatever the tag.
		/// </summary>
		private static object DeserializeParameterValue(ParameterValueType valueType, byte[] data) {
			if (data == null) {
				return null;
			}
			// Decoded for every tag but only used by the text-based branches; ByteArray returns
			// the raw bytes.
			string text = Encoding.UTF8.GetString(data);
			switch (valueType) {
				case ParameterValueType.None: return null;
				case ParameterValueType.ByteArray: return data;
				case ParameterValueType.SerializableObject: return BaseSerializableObjectUtilities.DeserializeFromJson(text);
				// Only the text from ToString was saved, so the string is rebuilt from that text
				// alone.
				case ParameterValueType.LocalizableString: return new LocalizableString(text);
				case ParameterValueType.String: return Json.Deserialize<string>(text);
				case ParameterValueType.Integer: return Json.Deserialize<int>(text);
				case ParameterValueType.Guid: return Json.Deserialize<Guid>(text);
				case ParameterValueType.Boolean: return Json.Deserialize<bool>(text);
				case ParameterValueType.Decimal: return Json.Deserialize<decimal>(text);
				case ParameterValueType.DateTime: return Json.Deserialize<DateTime>(text);
				case ParameterValueType.Double: return Json.Deserialize<double>(text);
				case ParameterValueType.CollectionMetadata:
					// Reads the array by position in the order SerializeParameterValue wrote it: 0
					// type names, 1 value names, 2 context id. Type.GetType returns null for a
					// name it cannot resolve, leaving null in the type list.
					var parts = Json.Deserialize<Newtonsoft.Json.Linq.JArray>(text);
					// A header is always created here, even when the saved context id was
					// Guid.Empty because the original had no Header.
					return new CollectionMetadata(parts[0].ToObject<string[]>().Select(Type.GetType).ToList(),
						parts[1].ToObject<string[]>()) {
						Header = new CollectionHeader(parts[2].ToObject<Guid>())
					};
				case ParameterValueType.Enum:
					// Splits at the first bar: the text before it is the enum type name, the text
					// after it is the member name parsed back with Enum.Parse.
					int separatorIndex = text.IndexOf('|');
					return Enum.Parse(Type.GetType(text.Substring(0, separatorIndex)), text.Substring(separatorIndex + 1));
				default: throw new UnsupportedTypeException(valueType.GetType());
			}
		}

		/// <summary>
		/// Deletes every stored parameter of the process; a null executor makes the base Execute
		/// use a new one.
		/// </summary>
		private void DeleteParameterData(Guid processUId, DBExecutor dbExecutor) {
			Execute(new Delete(UserConnection).From(ParameterDataTableName)
				.Where("ProcessId").IsEqual(Column.Parameter(processUId)), dbExecutor);
		}

		/// <summary>
		/// Deletes every collection item of the process across all parameters and contexts.
		/// </summary>
		private void DeleteCollectionItems(Guid processUId, DBExecutor dbExecutor) {
			Execute(new Delete(UserConnection).From(CollectionTableName)
				.Where("ProcessId").IsEqual(Column.Parameter(processUId)), dbExecutor);
		}

		/// <summary>
		/// Stores one item as its own row with a fresh Id; Index is its position within the
		/// process, parameter and context, which ReadCollectionItem matches and ReadCollectionItems
		/// sorts on. The value is the item's JSON as UTF-8 bytes.
		/// </summary>
		private void InsertCollectionItem(Guid processUId, Guid parameterId, Guid contextId, int index,
				ISerializableObject item) {
			Execute(new Insert(UserConnection).Into(CollectionTableName)
				.Set("Id", Column.Parameter(Guid.NewGuid()))
				.Set("ProcessId", Column.Parameter(processUId))
				.Set("ParameterId", Column.Parameter(parameterId))
				.Set("ContextId", Column.Parameter(contextId))
				.Set("Index", Column.Parameter(index))
				.Set("Value", BinaryParameter(Encoding.UTF8.GetBytes(BaseSerializableObjectUtilities.SerializeToJson(item)))));
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public void Register(ProcessElementData data) {
			// One UTC instant is used for both CreatedOn and ModifiedOn so a new row shows no
			// modification; GuidParameter writes null for empty ids.
			DateTime now = DateTime.UtcNow;
			Execute(new Insert(UserConnection).Into(ElementDataTableName)
				.Set("Id", Column.Parameter(data.Id))
				.Set("CreatedOn", Column.Parameter(now)).Set("CreatedById", GuidParameter(data.CreatedById))
				.Set("ModifiedOn", Column.Parameter(now)).Set("ModifiedById", GuidParameter(data.ModifiedById))
				.Set("SysProcessId", GuidParameter(data.ProcessId))
				.Set("SchemaElementUId", GuidParameter(data.SchemaElementUId))
				.Set("SchemaUId", GuidParameter(data.SchemaUId))
				.Set("StatusId", Column.Parameter(ProcessStatusIds.GetId(data.Status)))
				.Set("OwnerId", GuidParameter(data.OwnerId))
				.Set("PropertiesData", BinaryParameter(data.PropertiesData)));
		}

		/// <inheritdoc />
		public void Update(ProcessElementData data) {
			// Only the modification stamp and status always change; the ids, schema and process
			// link set by Register are left as they are.
			var update = new Update(UserConnection, ElementDataTableName)
				.Set("ModifiedOn", Column.Parameter(DateTime.UtcNow))
				.Set("ModifiedById", GuidParameter(data.ModifiedById))
				.Set("StatusId", Column.Parameter(ProcessStatusIds.GetId(data.Status)));
			// A null PropertiesData keeps the stored bytes rather than clearing them.
			if (data.PropertiesData != null) {
				update.Set("PropertiesData", BinaryParameter(data.PropertiesData));
			}
			Execute(update.Where("Id").IsEqual(Column.Parameter(data.Id)));
		}

		/// <inheritdoc />
		public ProcessElementsData GetProcessElementsData(Guid processUId) {
			// Fills two lists with two queries: the element rows of the process and the direct
			// subprocess rows whose ParentId is this process. An unknown id gives both lists
			// empty.
			var result = new ProcessElementsData();
			Select elementSelect = new Select(UserConnection)
				.Column("Id").Column("CreatedById").Column("CreatedOn").Column("ModifiedById").Column("ModifiedOn")
				.Column("SchemaElementUId").Column("StatusId").Column("OwnerId").Column("PropertiesData")
				.Column("SysProcessId").Column("SchemaUId")
				.From(ElementDataTableName)
				.Where("SysProcessId").IsEqual(Column.Parameter(processUId)) as Select;
			Read(elementSelect, reader => {
				var data = new ProcessElementData {
					ProcessId = reader.GetColumnValue<Guid>("SysProcessId"),
					SchemaUId = reader.GetColumnValue<Guid>("SchemaUId")
				};
				ReadBaseData(reader, data);
				result.Elements.Add(data);
			});
			Select subProcessSelect = CreateProcessDataSelect().Where("ParentId").IsEqual(Column.Parameter(processUId))
				as Select;
			Read(subProcessSelect, reader => result.SubProcesses.Add(ReadProcessData(reader)));
			return result;
		}

		/// <inheritdoc />
		public void Register(ProcessData data) {
			// ManagerName is stored as an empty string when null, while empty Guids become null
			// through GuidParameter.
			DateTime now = DateTime.UtcNow;
			Execute(new Insert(UserConnection).Into(ProcessDataTableName)
				.Set("Id", Column.Parameter(data.Id))
				.Set("CreatedOn", Column.Parameter(now)).Set("CreatedById", GuidParameter(data.CreatedById))
				.Set("ModifiedOn", Column.Parameter(now)).Set("ModifiedById", GuidParameter(data.ModifiedById))
				.Set("ParentId", GuidParameter(data.ParentId))
				.Set("SysSchemaId", GuidParameter(data.SchemaId))
				.Set("SchemaElementUId", GuidParameter(data.SchemaElementUId))
				.Set("StatusId", Column.Parameter(ProcessStatusIds.GetId(data.Status)))
				.Set("OwnerId", GuidParameter(data.OwnerId))
				.Set("ManagerName", Column.Parameter(data.ManagerName ?? string.Empty))
				.Set("StorageModes", Column.Parameter((int)data.StorageModes))
				.Set("FlowVisitor", BinaryParameter(data.FlowVisitor))
				.Set("PropertiesData", BinaryParameter(data.PropertiesData)));
		}

		/// <inheritdoc />
		public bool Register(ProcessListenerData listenerData, bool checkElementExist) {
			// With the check on, a select by element Id decides whether to insert; any returned
			// row counts as found, and a missing element returns false with nothing written.
			if (checkElementExist) {
				bool exists = false;
				Select select = new Select(UserConnection).Column("Id").From(ElementDataTableName)
					.Where("Id").IsEqual(Column.Parameter(listenerData.ProcessElementUId)) as Select;
				Read(select, reader => exists = true);
				if (!exists) {
					return false;
				}
			}
			DateTime now = DateTime.UtcNow;
			// Each call makes a new Id, so registering the same listener twice stores two rows.
			// Missing condition data and changed columns are stored as empty strings.
			Execute(new Insert(UserConnection).Into(ListenerTableName)
				.Set("Id", Column.Parameter(Guid.NewGuid()))
				.Set("CreatedOn", Column.Parameter(now)).Set("CreatedById", GuidParameter(listenerData.UserId))
				.Set("ModifiedOn", Column.Parameter(now)).Set("ModifiedById", GuidParameter(listenerData.UserId))
				.Set("EntitySchemaUId", Column.Parameter(listenerData.EntitySchemaUId))
				.Set("RecordId", Column.Parameter(listenerData.RecordId))
				.Set("RecordChangeType", Column.Parameter((int)listenerData.RecordChangeType))
				.Set("ProcessElementId", Column.Parameter(listenerData.ProcessElementUId))
				.Set("ConditionData", Column.Parameter(listenerData.ConditionData ?? string.Empty))
				.Set("ChangedColumns", Column.Parameter(listenerData.ChangedColumns ?? string.Empty)));
			return true;
		}

		/// <inheritdoc />
		public void Update(ProcessData data, UserConnection userConnection) {
			// The update is built on the connection passed in, not the stored one, but still runs
			// on an executor from the factory.
			var update = new Update(userConnection, ProcessDataTableName)
				.Set("ModifiedOn", Column.Parameter(DateTime.UtcNow))
				.Set("ModifiedById", GuidParameter(data.ModifiedById))
				.Set("StatusId", Column.Parameter(ProcessStatusIds.GetId(data.Status)))
				.Set("StorageModes", Column.Parameter((int)data.StorageModes));
			// PropertiesData and FlowVisitor are written only when present, so null leaves each
			// stored value unchanged.
			if (data.PropertiesData != null) {
				update.Set("PropertiesData", BinaryParameter(data.PropertiesData));
			}
			if (data.FlowVisitor != null) {
				update.Set("FlowVisitor", BinaryParameter(data.FlowVisitor));
			}
			Execute(update.Where("Id").IsEqual(Column.Parameter(data.Id)));
		}

		/// <inheritdoc />
		public IDictionary<Guid, ProcessData> GetProcessData(Guid processUId) {
			// Returns the process row together with its direct children, each keyed by its own Id;
			// the requested process sits under processUId and is absent when no such row exists.
			var result = new Dictionary<Guid, ProcessData>();
			Select select = CreateProcessDataSelect()
				.Where("Id").IsEqual(Column.Parameter(processUId))
				.Or("ParentId").IsEqual(Column.Parameter(processUId)) as Select;
			Read(select, reader => {
				ProcessData data = ReadProcessData(reader);
				result[data.Id] = data;
			});
			return result;
		}

		/// <inheritdoc />
		[Obsolete("7.18.4 | Method is not in use and will be removed in upcoming releases. Use GetProcessData method instead")]
		public bool TryGetProcessData(Guid processUId, out ProcessData processData) {
			// Discards the child entries and reports whether the process row itself was found.
			return GetProcessData(processUId).TryGetValue(processUId, out processData);
		}

		/// <inheritdoc />
		public Guid GetProcessId(Guid elementUId) {
			// Guid.Empty means the element row does not exist.
			Guid processId = Guid.Empty;
			Select select = new Select(UserConnection).Column("SysProcessId").From(ElementDataTableName)
				.Where("Id").IsEqual(Column.Parameter(elementUId)) as Select;
			Read(select, reader => processId = reader.GetColumnValue<Guid>("SysProcessId"));
			return processId;
		}

		/// <inheritdoc />
		public ProcessElementCompletionInfo GetElementCompletionInfo(Guid processElementUId) {
			// Returns null when the element has no row. Otherwise it walks ParentId upward one
			// query per level: for an element of process C whose parent is B and whose grandparent
			// is A with no parent, rootProcessUId goes C, B, A, and the fourth lookup returning
			// Guid.Empty ends the loop.
			Guid processUId = GetProcessId(processElementUId);
			if (processUId == Guid.Empty) {
				return null;
			}
			Guid rootProcessUId = processUId;
			for (Guid parentId = GetParentProcessId(rootProcessUId); parentId != Guid.Empty;
					parentId = GetParentProcessId(rootProcessUId)) {
				rootProcessUId = parentId;
			}
			return new ProcessElementCompletionInfo {
				ElementUId = processElementUId,
				ProcessUId = processUId,
				RootProcessUId = rootProcessUId
			};
		}

		/// <inheritdoc />
		public IList<ProcessIntermediateEventData> GetProcessIntermediateEvents(string signal) {
			// Groups rows by process: if the signal matches two waiting elements of process P and
			// one of Q, the result has two entries, P with two element ids and Q with one.
			var events = new Dictionary<Guid, ProcessIntermediateEventData>();
			Select select = new Select(UserConnection)
				.Column(ElementDataTableName, "SysProcessId")
				.Column(IntermediateEventTableName, "SysProcessElementId")
				.From(IntermediateEventTableName)
				.InnerJoin(ElementDataTableName).On(ElementDataTableName, "Id")
					.IsEqual(IntermediateEventTableName, "SysProcessElementId")
				.Where(IntermediateEventTableName, "Message").IsEqual(Column.Parameter(signal)) as Select;
			// The inner join drops events whose element row is gone, so every returned id belongs
			// to an existing element.
			Read(select, reader => {
				Guid processId = reader.GetColumnValue<Guid>("SysProcessId");
				if (!events.TryGetValue(processId, out ProcessIntermediateEventData data)) {
					events[processId] = data = new ProcessIntermediateEventData { Id = processId };
				}
				data.ElementIds.Add(reader.GetColumnValue<Guid>("SysProcessElementId"));
			});
			return events.Values.ToList();
		}

		/// <inheritdoc />
		[Obsolete("7.18.4 | Method is not in use and will be removed in upcoming releases")]
		public IDictionary<Guid, ProcessElementToDoData> GetProcessElementsToDo(IList<Guid> elementIds) {
			// A null or empty id list returns an empty result without a query.
			var result = new Dictionary<Guid, ProcessElementToDoData>();
			if (elementIds.IsNullOrEmpty()) {
				return result;
			}
			// ManagerName comes from the SysSchema row of the process, not from the ManagerName
			// column of SysProcessData.
			Select select = new Select(UserConnection)
				.Column(ElementDataTableName, "Id")
				.Column("SysSchema", "UId").As("ProcessSchemaUId")
				.Column("SysSchema", "ManagerName")
				.Column(ElementDataTableName, "CreatedOn")
				.From(ElementDataTableName)
				.InnerJoin(ProcessDataTableName).On(ProcessDataTableName, "Id").IsEqual(ElementDataTableName, "SysProcessId")
				.InnerJoin("SysSchema").On("SysSchema", "Id").IsEqual(ProcessDataTableName, "SysSchemaId")
				.Where(ElementDataTableName, "Id").In(Column.Parameters(elementIds)) as Select;
			// Keyed by element Id; ids with no matching element, process or schema row are absent
			// from the result.
			Read(select, reader => {
				Guid id = reader.GetColumnValue<Guid>("Id");
				result[id] = new ProcessElementToDoData {
					Id = id,
					ProcessSchemaUId = reader.GetColumnValue<Guid>("ProcessSchemaUId"),
					ManagerName = reader.GetColumnValue<string>("ManagerName"),
					Date = reader.GetColumnValue<DateTime>("CreatedOn")
				};
			});
			return result;
		}

		/// <inheritdoc />
		public void RemoveProcessListener(string entitySchemaName, string entitySchemaPrimaryColumnName, Guid entityId,
				Guid processElementUId, EntityChangeType entityChangeType, DBExecutor dbExecutor) {
			// The schema name is turned into its UId because listener rows store the UId; a row is
			// deleted only when schema, record, element and change type all match.
			EntitySchema entitySchema = UserConnection.EntitySchemaManager.GetInstanceByName(entitySchemaName);
			Execute(new Delete(UserConnection).From(ListenerTableName)
				.Where("EntitySchemaUId").IsEqual(Column.Parameter(entitySchema.UId))
				.And("RecordId").IsEqual(Column.Parameter(entityId))
				.And("ProcessElementId").IsEqual(Column.Parameter(processElementUId))
				.And("RecordChangeType").IsEqual(Column.Parameter((int)entityChangeType)), dbExecutor);
		}

		/// <inheritdoc />
		public void DeleteProcessData(Guid processId, DBExecutor dbExecutor) {
			// Listener and event rows are found through the element ids of the process, so they go
			// before the element rows; deleting elements first would leave them unmatched. The
			// process row goes last. Subprocesses and process-entity links are not touched here.
			Execute(new Delete(UserConnection).From(ListenerTableName)
				.Where("ProcessElementId").In(CreateProcessElementIdsSelect(processId)), dbExecutor);
			Execute(new Delete(UserConnection).From(IntermediateEventTableName)
				.Where("SysProcessElementId").In(CreateProcessElementIdsSelect(processId)), dbExecutor);
			Execute(new Delete(UserConnection).From(ElementDataTableName)
				.Where("SysProcessId").IsEqual(Column.Parameter(processId)), dbExecutor);
			DeleteParameterData(processId, dbExecutor);
			DeleteCollectionItems(processId, dbExecutor);
			Execute(new Delete(UserConnection).From(ProcessDataTableName)
				.Where("Id").IsEqual(Column.Parameter(processId)), dbExecutor);
		}

		/// <inheritdoc />
		public IEnumerable<Guid> ForceDeleteProcessData(Guid processId) {
			// Deletes depth first, children before parent, and returns the ids in that order: for
			// A with child B with child C the result is C, B, A.
			var deletedIds = new List<Guid>();
			foreach (Guid subProcessId in GetSubProcessIds(processId)) {
				deletedIds.AddRange(ForceDeleteProcessData(subProcessId));
			}
			// The deletes of one process share one executor, which is disposed before the parent's
			// deletes begin.
			using (DBExecutor dbExecutor = ExecutorFactory()) {
				DeleteProcessData(processId, dbExecutor);
			}
			deletedIds.Add(processId);
			return deletedIds;
		}

		/// <inheritdoc />
		public IList<Guid> GetProcessIds(Guid entitySchemaUId, Guid recordId, string managerName) {
			// Distinct because one process can have several elements listening to the same record,
			// which would repeat its Id.
			var ids = new List<Guid>();
			Select select = new Select(UserConnection).Distinct()
				.Column(ProcessDataTableName, "Id")
				.From(ListenerTableName)
				.InnerJoin(ElementDataTableName).On(ElementDataTableName, "Id").IsEqual(ListenerTableName, "ProcessElementId")
				.InnerJoin(ProcessDataTableName).On(ProcessDataTableName, "Id").IsEqual(ElementDataTableName, "SysProcessId")
				.Where(ListenerTableName, "EntitySchemaUId").IsEqual(Column.Parameter(entitySchemaUId))
				.And(ListenerTableName, "RecordId").IsEqual(Column.Parameter(recordId))
				.And(ProcessDataTableName, "ManagerName").IsEqual(Column.Parameter(managerName)) as Select;
			Read(select, reader => ids.Add(reader.GetColumnValue<Guid>("Id")));
			return ids;
		}

		/// <inheritdoc />
		public IList<ProcessListener> GetProcessListeners(Guid entitySchemaUId, Guid recordId,
				EntityChangeType changeType, DBExecutor dbExecutor) {
			var listeners = new List<ProcessListener>();
			// Inner joins drop listeners whose element or process row is gone, while the outer
			// join keeps a listener even when its process has no SysSchema row.
			Select select = new Select(UserConnection)
				.Column(ListenerTableName, "ProcessElementId")
				.Column(ListenerTableName, "RecordChangeType")
				.Column(ListenerTableName, "ConditionData")
				.Column(ListenerTableName, "ChangedColumns")
				.Column(ProcessDataTableName, "Id").As("SysProcessDataId")
				.Column(ProcessDataTableName, "ManagerName")
				.Column("SysSchema", "UId").As("ProcessSchemaUId")
				.From(ListenerTableName)
				.InnerJoin(ElementDataTableName).On(ElementDataTableName, "Id").IsEqual(ListenerTableName, "ProcessElementId")
				.InnerJoin(ProcessDataTableName).On(ProcessDataTableName, "Id").IsEqual(ElementDataTableName, "SysProcessId")
				.LeftOuterJoin("SysSchema").On("SysSchema", "Id").IsEqual(ProcessDataTableName, "SysSchemaId")
				.Where(ListenerTableName, "EntitySchemaUId").IsEqual(Column.Parameter(entitySchemaUId))
				.And(ListenerTableName, "RecordId").IsEqual(Column.Parameter(recordId))
				.And(ListenerTableName, "RecordChangeType").IsEqual(Column.Parameter((int)changeType)) as Select;
			// Runs on the caller's executor when one is given, so the read shares it; with null
			// the base Read makes and disposes its own.
			Read(select, reader => listeners.Add(new ProcessListener {
				Id = reader.GetColumnValue<Guid>("ProcessElementId"),
				RecordChangetype = (EntityChangeType)reader.GetColumnValue<int>("RecordChangeType"),
				ConditionData = reader.GetColumnValue<string>("ConditionData"),
				ChangedColumns = reader.GetColumnValue<string>("ChangedColumns"),
				ManagerName = reader.GetColumnValue<string>("ManagerName"),
				SysProcessDataId = reader.GetColumnValue<Guid>("SysProcessDataId"),
				ProcessSchemaUId = reader.GetColumnValue<Guid>("ProcessSchemaUId")
			}), dbExecutor);
			return listeners;
		}

		/// <inheritdoc />
		public IDictionary<string, ProcessParameterInfo> GetParametersInfo(Guid processUId,
				BaseProcessSchema baseProcessSchema) {
			// Maps each stored ParameterId back to its path through the schema; rows with no
			// MapInfo, or with an id the schema no longer has, are skipped.
			var result = new Dictionary<string, ProcessParameterInfo>();
			IDictionary<Guid, string> paths = baseProcessSchema.ParameterIdPaths;
			Select select = new Select(UserConnection).Column("ParameterId").Column("MapInfo")
				.From(ParameterDataTableName)
				.Where("ProcessId").IsEqual(Column.Parameter(processUId)) as Select;
			Read(select, reader => {
				byte[] mapInfo = ReadBytes(reader, "MapInfo");
				if (mapInfo != null && paths.TryGetValue(reader.GetColumnValue<Guid>("ParameterId"), out string path)) {
					result[path] = Json.Deserialize<ProcessParameterInfo>(Encoding.UTF8.GetString(mapInfo));
				}
			});
			return result;
		}

		/// <inheritdoc />
		public void SaveParameterData(Guid processUId, BaseProcessSchema baseProcessSchema,
				IReadOnlyCollection<ParameterData> parametersData) {
			// Only changed parameters are written. The dictionary indexer throws when a path is
			// not in the schema, ending the loop with earlier parameters already saved.
			IDictionary<string, Guid> parameterIds = baseProcessSchema.ParameterPathIds;
			foreach (ParameterData parameterData in parametersData.Where(data => data.IsChanged)) {
				Guid parameterId = parameterIds[parameterData.Path];
				object value = parameterData.Value.Value;
				ParameterValueType valueType = GetParameterValueType(value);
				ProcessParameterInfo mapInfo = parameterData.MapInfo.Value;
				// Delete then insert acts as a replace of the one row per process and parameter,
				// so a value saved again never leaves two rows.
				Execute(new Delete(UserConnection).From(ParameterDataTableName)
					.Where("ProcessId").IsEqual(Column.Parameter(processUId))
					.And("ParameterId").IsEqual(Column.Parameter(parameterId)));
				Execute(new Insert(UserConnection).Into(ParameterDataTableName)
					.Set("Id", Column.Parameter(Guid.NewGuid()))
					.Set("ProcessId", Column.Parameter(processUId))
					.Set("ParameterId", Column.Parameter(parameterId))
					.Set("ValueType", Column.Parameter((int)valueType))
					.Set("Value", BinaryParameter(SerializeParameterValue(valueType, value)))
					.Set("MapInfo", BinaryParameter(mapInfo == null ? null : Encoding.UTF8.GetBytes(Json.Serialize(mapInfo)))));
				// Cleared only after both queries succeed, so a failure leaves the parameter
				// marked changed for a later save.
				parameterData.AcceptChanges();
			}
		}

		/// <inheritdoc />
		public void RemoveParametersData(Guid processUId) {
			// Passing null makes the delete run on a new executor.
			DeleteParameterData(processUId, null);
		}

		/// <inheritdoc />
		public Option<object> GetParameterData(Guid processUId, string path, BaseProcessSchema baseProcessSchema) {
			// Three outcomes: None when the path is unknown to the schema, None when no row was
			// stored, and Some holding null when a null value was stored, so a caller can tell a
			// missing value from a null one.
			if (!baseProcessSchema.ParameterPathIds.TryGetValue(path, out Guid parameterId)) {
				return Option<object>.None;
			}
			Option<object> result = Option<object>.None;
			Select select = new Select(UserConnection).Column("ValueType").Column("Value")
				.From(ParameterDataTableName)
				.Where("ProcessId").IsEqual(Column.Parameter(processUId))
				.And("ParameterId").IsEqual(Column.Parameter(parameterId)) as Select;
			Read(select, reader => {
				var valueType = (ParameterValueType)reader.GetColumnValue<int>("ValueType");
				result = Option<object>.Some(DeserializeParameterValue(valueType, ReadBytes(reader, "Value")));
			});
			return result;
		}

		/// <inheritdoc />
		public ICompositeObject ReadCollectionItem(Guid processUId, Guid parameterId,
				CollectionMetadata collectionMetadata, int index) {
			// Returns null when no row has this index in the collection's context or when the
			// stored object is not an ICompositeObject.
			ICompositeObject item = null;
			Select select = new Select(UserConnection).Column("Value").From(CollectionTableName)
				.Where("ProcessId").IsEqual(Column.Parameter(processUId))
				.And("ParameterId").IsEqual(Column.Parameter(parameterId))
				.And("ContextId").IsEqual(Column.Parameter(collectionMetadata.Header.ContextId))
				.And("Index").IsEqual(Column.Parameter(index)) as Select;
			Read(select, reader => item = BaseSerializableObjectUtilities.DeserializeFromJson(
				Encoding.UTF8.GetString(ReadBytes(reader, "Value"))) as ICompositeObject);
			return item;
		}

		/// <inheritdoc />
		public ICompositeObjectList<ICompositeObject> ReadCollectionItems(Guid processUId, Guid parameterId,
				CollectionMetadata collectionHeader) {
			// Sorting by Index returns the items in the order they were written.
			var items = new CompositeObjectList<ICompositeObject>();
			Select select = new Select(UserConnection).Column("Value").From(CollectionTableName)
				.Where("ProcessId").IsEqual(Column.Parameter(processUId))
				.And("ParameterId").IsEqual(Column.Parameter(parameterId))
				.And("ContextId").IsEqual(Column.Parameter(collectionHeader.Header.ContextId))
				.OrderByAsc("Index") as Select;
			Read(select, reader => items.Add(BaseSerializableObjectUtilities.DeserializeFromJson(
				Encoding.UTF8.GetString(ReadBytes(reader, "Value"))) as ICompositeObject));
			return items;
		}

		/// <inheritdoc />
		public void WriteCollectionItem<TItem>(Guid processUId, Guid parameterId, CollectionMetadata collectionHeader,
				Guid contextId, TItem item) where TItem : ISerializableObject, ICompositeObject {
			// Appends by taking the current item count as the new index: with items at 0, 1 and 2
			// the count is 3 and the new item gets index 3. This relies on indexes running from 0
			// without gaps, as WriteCollectionItems writes them. The context comes from the
			// contextId argument, not from the metadata header.
			int index = 0;
			Select select = new Select(UserConnection).Column(Func.Count("Id")).As("Count").From(CollectionTableName)
				.Where("ProcessId").IsEqual(Column.Parameter(processUId))
				.And("ParameterId").IsEqual(Column.Parameter(parameterId))
				.And("ContextId").IsEqual(Column.Parameter(contextId)) as Select;
			Read(select, reader => index = reader.GetColumnValue<int>("Count"));
			InsertCollectionItem(processUId, parameterId, contextId, index, item);
		}

		/// <inheritdoc />
		public void WriteCollectionItems(Guid processUId, Guid parameterId, CollectionMetadata collectionHeader,
				IReadOnlyCollection<ICompositeObject> collection) {
			// Replaces the whole collection of this context: old rows are deleted and the items
			// are renumbered from 0, so an empty collection just clears it.
			Execute(new Delete(UserConnection).From(CollectionTableName)
				.Where("ProcessId").IsEqual(Column.Parameter(processUId))
				.And("ParameterId").IsEqual(Column.Parameter(parameterId))
				.And("ContextId").IsEqual(Column.Parameter(collectionHeader.Header.ContextId)));
			int index = 0;
			foreach (ICompositeObject item in collection) {
				InsertCollectionItem(processUId, parameterId, collectionHeader.Header.ContextId, index++,
					(ISerializableObject)item);
			}
		}

		/// <inheritdoc />
		public void RemoveCollectionItems(Guid processUId) {
			// Removes every collection item of the process, on a new executor.
			DeleteCollectionItems(processUId, null);
		}

		/// <inheritdoc />
		public void RemoveCollectionItems(IEnumerable<Guid> processUIds) {
			// Each process is cleared by its own delete on its own new executor.
			foreach (Guid processUId in processUIds) {
				DeleteCollectionItems(processUId, null);
			}
		}

		/// <inheritdoc />
		public void SetProcessListener(EntityProcessListenerData listenerData, UserConnection userConnection) {
			// Skips the element check, so a listener row is always inserted; condition data and
			// changed columns are left unset and end up stored as empty strings.
			Register(new ProcessListenerData {
				EntitySchemaUId = userConnection.EntitySchemaManager.GetInstanceByName(listenerData.SchemaName).UId,
				RecordId = listenerData.PrimaryColumnValue,
				RecordChangeType = listenerData.ChangeType,
				ProcessElementUId = listenerData.ProcessElementUId,
				UserId = userConnection.CurrentUser.Id
			}, false);
		}

		/// <inheritdoc />
		public IList<DashboardItem> GetDashboardItems(int rowCount, Guid entitySchemaUId, Guid entityId, Guid cultureId) {
			// Finds to-do rows of processes linked to the entity through SysProcessEntity, newest
			// StartDate first and at most rowCount rows; the outer joins keep items that have no
			// contact or group.
			var items = new List<DashboardItem>();
			Select select = new Select(UserConnection).Top(rowCount)
				.Column("SysProcessElementToDo", "Id")
				.Column(ProcessEntityTableName, "EntityId")
				.Column(ProcessEntityTableName, "EntitySchemaUId")
				.Column("SysProcessElementToDo", "Title").As("ElementCaption")
				.Column("SysProcessElementToDo", "StartDate").As("Date")
				.Column("Contact", "Name").As("ContactName")
				.Column("SysAdminUnit", "Name").As("RoleName")
				.Column("SysProcessElementToDo", "ProcessSchemaUId")
				.Column("SysProcessElementToDo", "ExtraData")
				.From("SysProcessElementToDo")
				.InnerJoin(ProcessEntityTableName).On(ProcessEntityTableName, "SysProcessId")
					.IsEqual("SysProcessElementToDo", "SysProcessDataId")
				.LeftOuterJoin("Contact").On("Contact", "Id").IsEqual("SysProcessElementToDo", "ContactId")
				.LeftOuterJoin("SysAdminUnit").On("SysAdminUnit", "Id").IsEqual("SysProcessElementToDo", "GroupId")
				.Where(ProcessEntityTableName, "EntitySchemaUId").IsEqual(Column.Parameter(entitySchemaUId))
				.And(ProcessEntityTableName, "EntityId").IsEqual(Column.Parameter(entityId))
				.OrderByDesc("SysProcessElementToDo", "StartDate") as Select;
			Read(select, reader => items.Add(new DashboardItem(reader)));
			return items;
		}

		/// <inheritdoc />
		public bool GetIsProcessEntityExist(Guid processId, Guid entitySchemaUId, Guid entityId) {
			// Any returned row means the link exists; the three ids must all match.
			bool exists = false;
			Select select = new Select(UserConnection).Column("Id").From(ProcessEntityTableName)
				.Where("SysProcessId").IsEqual(Column.Parameter(processId))
				.And("EntitySchemaUId").IsEqual(Column.Parameter(entitySchemaUId))
				.And("EntityId").IsEqual(Column.Parameter(entityId)) as Select;
			Read(select, reader => exists = true);
			return exists;
		}

		/// <inheritdoc />
		public void RegisterProcessEntity(Guid processId, Guid entitySchemaUId, Guid entityId, Guid userId,
				string primaryDisplayColumnValue) {
			// Inserts a new link row with a fresh Id on each call without checking for an existing
			// one; GetIsProcessEntityExist answers that question. A null display value is stored
			// as an empty string.
			DateTime now = DateTime.UtcNow;
			Execute(new Insert(UserConnection).Into(ProcessEntityTableName)
				.Set("Id", Column.Parameter(Guid.NewGuid()))
				.Set("CreatedOn", Column.Parameter(now)).Set("CreatedById", GuidParameter(userId))
				.Set("ModifiedOn", Column.Parameter(now)).Set("ModifiedById", GuidParameter(userId))
				.Set("SysProcessId", Column.Parameter(processId))
				.Set("EntitySchemaUId", Column.Parameter(entitySchemaUId))
				.Set("EntityId", Column.Parameter(entityId))
				.Set("EntityDisplayValue", Column.Parameter(primaryDisplayColumnValue ?? string.Empty)));
		}

		/// <inheritdoc />
		public void RemoveProcessEntities(Guid processUId) {
			// Deletes every entity link of the process; DeleteProcessData leaves these rows, so
			// they are removed only through this call.
			Execute(new Delete(UserConnection).From(ProcessEntityTableName)
				.Where("SysProcessId").IsEqual(Column.Parameter(processUId)));
		}

		#endregion

	}

	#endregion

}
