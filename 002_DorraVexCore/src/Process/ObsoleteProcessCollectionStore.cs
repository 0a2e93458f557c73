using DorraVex.Common;
using DorraVex.Core.Process.Models;
using DorraVex.Core.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DorraVex.Core.Process
{
	/// <summary>
	/// Класс для работы коллекциями процесса старого формата.
	/// </summary>
	internal class ObsoleteProcessCollectionStore : IProcessCollectionStore
	{
		#region Properties: Private

		/// <summary>
		/// Reads and writes whole collections, so items below the threshold stay inline in the
		/// parameter value.
		/// </summary>
		private readonly ICollectionStoreDBProvider _dbProvider;
		private readonly IProcessInstanceParameterStore _processParameterStore;
		private readonly Guid _processUId;
		/// <summary>
		/// None means the global feature setting decides; once set, the local value overrides it on
		/// every read.
		/// </summary>
		private Option<bool> _useOptimizedCollectionStore = Option<bool>.None;

		#endregion

		#region Properties: Internal

		internal Func<Guid> GetContextIdFunc { get; set; } = () => Guid.NewGuid();

		#endregion
		#region Constructors: Public

		/// <summary>
		/// Инициализирует переменные.
		/// </summary>
		/// <param name="dbProvider">Провайдер для хранения и чтения коллекций процесса.</param>
		/// <param name="processParameterStore">Хранилище параметров процесса.</param>
		/// <param name="processUId">Id процесса.</param>
		public ObsoleteProcessCollectionStore(ICollectionStoreDBProvider dbProvider
			, IProcessInstanceParameterStore processParameterStore, Guid processUId)
		{
			_dbProvider = dbProvider;
			_processParameterStore = processParameterStore;
			_processUId = processUId;
		}

		#endregion

		#region Properties: Internal

		internal bool UseOptimizedCollectionStore {
			get {
				return _useOptimizedCollectionStore.ValueOr(GlobalAppSettings.FeatureUseOptimizedCollectionStore);
			}
			set {
				_useOptimizedCollectionStore = Option<bool>.Some(value);
			}
		}
		/// <summary>
		/// Collections with at least this many items go to the database and only a header is stored
		/// in the parameter; 99 items stay inline, 100 do not.
		/// </summary>
		private static int ItemsCountThatIsSavedAsOneRecord { get; } = 100;
		
		#endregion

		#region Methods: Private

		/// <summary>
		/// Anything other than a byte array, including null, yields null, so callers fall through
		/// to their empty result.
		/// </summary>
		private static ISerializableObject ReadSerializableObjectBytes(object value) {
			if (value is byte[] bytes) {
				return BaseSerializableObjectUtilities.DeserializeFromJsonBytes(bytes);
			}
			return null;
		}

		private ISerializableObject ReadSerializableObject(string parameterPath) {
			object value = _processParameterStore.FindParameterValue(parameterPath);
			return ReadSerializableObjectBytes(value);
		}

		private bool GetCanOptimize(IReadOnlyCollection<ICompositeObject> items) {
			return UseOptimizedCollectionStore && items.Count >= ItemsCountThatIsSavedAsOneRecord;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Пытается прочитать коллекцию из переданных данных о параметрам.
		/// </summary>
		/// <param name="parameterValue">Значение параметра.</param>
		/// <param name="parameterPath">Путь к параметру.</param>
		/// <param name="items">Коллекция записей.</param>
		/// <returns>Если удалось прочитать коллекцию, то true, иначе - false.</returns>
		public bool TryReadCollection(object parameterValue, string parameterPath,
				out IReadOnlyCollection<ICompositeObject> items) {
			items = null;
			ISerializableObject actualValue = ReadSerializableObjectBytes(parameterValue);
			// An inline list is returned as is, without touching the database.
			if (actualValue is ICompositeObjectList<ICompositeObject> list) {
				items = list;
				return true;
			}
			if (actualValue is CollectionHeader header) {
				// A header with an empty context id is treated as unreadable and the method
				// returns false.
				if (GuidUtilities.IsNotEmpty(header.ContextId)) {
					items = _dbProvider.ReadCollection(_processUId, parameterPath, header.ContextId);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Считывает из базы данных количество записей в коллекции.
		/// </summary>
		/// <param name="parameterPath">Путь к параметру процесса, содержащему коллекцию.</param>
		/// <returns>Количество записей коллекции.</returns>
		public int ReadCollectionCount(string parameterPath) {
			ISerializableObject items = ReadSerializableObject(parameterPath);
			if (items is ICompositeObjectList<ICompositeObject> list) {
				return list.Count;
			}
			if (items is CollectionHeader header) {
				// The count is taken for the header's current context id, so items appended under
				// another context are not counted here.
				return header.GetCount(header.ContextId);
			}
			return 0;
		}

		/// <summary>
		/// Считывает из базы данных запись коллекции с указанным номером.
		/// </summary>
		/// <param name="parameterPath">Путь к параметру процесса, содержащему коллекцию.</param>
		/// <param name="index">Номер записи в коллекции.</param>
		/// <returns>Запись коллекции.</returns>
		public ICompositeObject ReadCollectionItem(string parameterPath, int index) {
			ISerializableObject items = ReadSerializableObject(parameterPath);
			ICompositeObject item;
			if (items is CollectionHeader header) {
				item = _dbProvider.ReadCollectionItem(_processUId, parameterPath, header.ContextId, index);
			} else {
				// An index past the end, or an unreadable value, gives null here and an empty
				// CompositeObject below.
				item = (items as IEnumerable<ICompositeObject>)?.Skip(index).FirstOrDefault();
			}
			return item ?? new CompositeObject();
		}
		
		/// <summary>
		/// Добавляет запись в конец коллекции.
		/// </summary>
		/// <typeparam name="TItem">Тип элемента коллекции.</typeparam>
		/// <param name="contextId">Id контекста, в котором производится добавление.</param>
		/// <param name="parameterPath">Путь к параметру процесса, куда добавляется элемент.</param>
		/// <param name="item">Добавляемый элемент.</param>
		public void AppendCollectionItem<TItem>(Guid contextId, string parameterPath, TItem item)
				where TItem : ICompositeObject, ISerializableObject {
			// A missing or inline value starts a new header, so appending always turns the
			// parameter into header form.
			CollectionHeader header = ReadSerializableObject(parameterPath) as CollectionHeader ?? new CollectionHeader();
			// The current count becomes the new item's index: with 3 items the next one is stored
			// as item 3.
			int itemId = header.GetCount(contextId);
			_dbProvider.AddCollectionItem(_processUId, parameterPath, contextId, itemId, item);
			// The count is raised only after the provider call, so an exception there leaves the
			// header unchanged.
			header.IncrementCount(contextId);
			_processParameterStore.SetParameterValue(parameterPath, header);
		}

		/// <summary>
		/// Удаляет все данные табличных параметров.
		/// </summary>
		public void RemoveCollections() {
			_dbProvider.RemoveCollections(_processUId);
		}

		/// <summary>
		/// Актуализирует значение поля CollectionHeader.ContextId.
		/// </summary>
		/// <param name="parameterPath">Путь к параметру.</param>
		/// <param name="contextId">Актуальный id контекста.</param>
		public void ActualizeCurrentContextId(string parameterPath, Guid contextId) {
			CollectionHeader header = ReadSerializableObject(parameterPath) as CollectionHeader;
			if (header != null) {
				header.ContextId = contextId;
				_processParameterStore.SetParameterValue(parameterPath, header);
			}
		}

		public byte[] SaveCollection(string parameterPath, ISerializableObject items)
		{
			// The id is taken before the size check, so GetContextIdFunc is called even when the
			// collection stays inline.
			Guid contextId = GetContextIdFunc.Invoke();
			if (items is ICompositeObjectList<ICompositeObject> list && GetCanOptimize(list))
			{
				var header = new CollectionHeader
				{
					ContextId = contextId
				};
				// The new header starts with the full list count, for example 150 items give a
				// count of 150 under the new context.
				header.IncrementCount(contextId, list.Count);
				_dbProvider.AddCollectionItems(_processUId, parameterPath, contextId, list);
				// The returned bytes hold only the header; the items live in the database under
				// the same context id.
				return BaseSerializableObjectUtilities.Serialize(header);
			}
			return BaseSerializableObjectUtilities.Serialize(items);
		}

		#endregion
	}
}
