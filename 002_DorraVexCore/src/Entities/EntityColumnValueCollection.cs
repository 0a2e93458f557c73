namespace DorraVex.Core.Entities
{
	#region Imports

	using System;
	using System.Data;
	using System.Collections;
	using System.Collections.Generic;
	using DorraVex.Common;

	#endregion

	/// <summary>
	/// Представляет коллекцию значений столбцов сущности.
	/// </summary>
	public class EntityColumnValueCollection : IEnumerable<EntityColumnValue>, ICloneable
	{
		#region Constructors: Public
		
		/// <summary>
		/// Инициализация экземпляра класса <see cref="EntityColumnValueCollection"/>.
		/// </summary>
		/// <param name="userConnection">Подключение к приложению.</param>
		public EntityColumnValueCollection(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		/// <summary>
		/// Инициализация экземпляра класса <see cref="EntityColumnValueCollection"/>.
		/// </summary>
		/// <param name="userConnection">Подключение к приложению.</param>
		/// <param name="columns">Коллекция столбцов.</param> 
		public EntityColumnValueCollection(UserConnection userConnection, EntitySchemaColumnCollection columns) {
			_userConnection = userConnection;
			foreach (EntitySchemaColumn column in columns) {
				string name = column.ColumnValueName;
				Add(new EntityColumnValue(userConnection) {
					Column = column,
					Name = name,
					IsVirtual = column.IsVirtual
				});
				string displayName = column.DisplayColumnValueName;
				// A column whose display name differs from its value name gets an extra virtual
				// slot for display text. When its reference schema has an image column, it also
				// gets an image slot.
				if (!name.Equals(displayName)) {
					Add(new EntityColumnValue(userConnection) {
						Column = column,
						Name = displayName,
						IsVirtual = true
					});
					if (column.ReferenceSchema != null && column.ReferenceSchema.PrimaryImageColumn != null) {
						Add(new EntityColumnValue(userConnection) {
							Column = column,
							Name = column.PrimaryImageColumnValueName,
							IsVirtual = true
						});
					}
				}
			}
		}

		/// <summary>
		/// Инициализация экземпляра класса <see cref="EntityColumnValueCollection"/>.
		/// </summary>
		/// <param name="source">Исходный экземпляр коллекции.</param>
		public EntityColumnValueCollection(EntityColumnValueCollection source) {
			_userConnection = source._userConnection;
			foreach (EntityColumnValue sourceValue in source) {
				Add(new EntityColumnValue(sourceValue));
			}
		}
		
		#endregion
		
		#region Properties: Public
		
		/// <summary>
		/// Количество значений столбцов сущности.
		/// </summary>
		public int Count {
			get {
				return _columnValues.Count;
			}
		}
		#endregion

		#region Fields: Private

		private readonly UserConnection _userConnection;

		/// <summary>
		/// Names are matched case-sensitively. The initial capacity of 20 only sizes the table.
		/// </summary>
		private readonly IDictionary<string, EntityColumnValue> _columnValues =
			new Dictionary<string, EntityColumnValue>(20);

		#endregion

		#region Methods: Public

		/// <summary>
		/// Загружает значение для конкретного столбца.
		/// </summary>
		/// <remarks>Не может использоваться внутри <see cref="Entity"/> при
		/// реализации чтения данных.</remarks>
		/// <param name="name">Имя столбца.</param>
		/// <param name="value">Значение столбца.</param>
		public void ForceLoadColumnValue(string name, object value) {
			EntityColumnValue columnValue = FindByName(name);
			// Unknown names get a virtual value with no schema column, so LoadValue stores the
			// object as it is, without type conversion.
			if (columnValue == null) {
				columnValue = new EntityColumnValue(_userConnection) {
					Name = name,
					IsVirtual = true
				};
				Add(columnValue);
			}
			columnValue.LoadValue(value);
		}
		
		/// <summary>
		/// Загружает значение для конкретного столбца из указанного экземпляра класса
		/// <see cref="IDataReader"/>.
		/// </summary>
		/// <remarks>Не может использоваться внутри <see cref="Entity"/> при
		/// реализации чтения данных.</remarks>
		/// <param name="name">Имя столбца.</param>
		/// <param name="dataReader">Экземпляр класса <see cref="IDataReader"/>.</param>
		/// <param name="fieldIndex">Индекс загружаемого столбца.</param>
		/// <param name="packageSize">Размер пакета.</param>
		public void ForceLoadColumnValue(string name, IDataReader dataReader, int fieldIndex, int packageSize) {
			EntityColumnValue columnValue = FindByName(name);
			if (columnValue == null) {
				columnValue = new EntityColumnValue(_userConnection) {
					Name = name,
					IsVirtual = true
				};
				Add(columnValue);
			}
			columnValue.LoadValue(dataReader, fieldIndex, packageSize);
		}

		/// <summary>
		/// Возвращает значение столбца с указанным именем. Если в коллекции значения столбца нет,
		/// то новое значение будет создано и добавлено в коллекцию.
		/// </summary>
		/// <param name="name">Имя столбца.</param>
		public EntityColumnValue ForceGetByName(string name) {
			EntityColumnValue result = FindByName(name);
			if (result == null) {
				result = new EntityColumnValue(_userConnection) {Name = name, IsVirtual = true};
				Add(result);
			}
			return result;
		}

		/// <summary>
		/// Добавляет в коллекцию указанное значений столбца.
		/// </summary>
		/// <param name="item">Добавляемое значение столбца.</param>
		public void Add(EntityColumnValue item) {
			// Dictionary.Add throws on a duplicate name. Callers use FindByName or ForceGetByName
			// to avoid adding the same name twice.
			_columnValues.Add(item.Name, item);
		}
		
		/// <summary>
		/// Удаляет из коллекции значения столбцов.
		/// </summary>
		public void Clear() {
			_columnValues.Clear();
		}
		
		/// <summary>
		/// Возвращает из коллекции значение столбца с указанным именем. Если такого значения
		/// в коллекции нет, то возвращается <see langword="Null"/>.
		/// </summary>
		/// <param name="name">Имя столбца, по которому будет осуществляться возврат значения
		/// из коллекции.</param>
		public EntityColumnValue FindByName(string name) {
			_columnValues.TryGetValue(name, out var result);
			return result;
		}

		/// <summary>
		/// Возвращает из коллекции значение столбца с указанным именем. Если такого значения
		/// в коллекции нет, то возвращается исключение <see cref="ItemNotFoundException"/>.
		/// </summary>
		/// <param name="name">Имя столбца, по которому будет осуществляться возврат значения
		/// из коллекции.</param>
		public EntityColumnValue GetByName(string name) {
			EntityColumnValue result = FindByName(name);
			if (result != null) {
				return result;
			}
			throw new ItemNotFoundException(
				(string)new LocalizableString(
					"DorraVex.Core", "Common.Exception.ItemByNameNotFound"), new[] {name});
		}
		
		/// <summary>
		/// Создает и возвращает копию экземпляра класса
		/// <see cref="EntityColumnValueCollection"/>.
		/// </summary>
		public object Clone() {
			return new EntityColumnValueCollection(this);
		}

		#endregion

		#region IEnumerable<EntityColumnValue> Members

		/// <summary>
		/// Коллекция значений столбцов.
		/// </summary>
		public IEnumerator<EntityColumnValue> GetEnumerator() {
			// Enumeration order follows the dictionary and is not guaranteed to match the schema
			// column order.
			return _columnValues.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Удаляет значения столбцов в коллекции.
		/// </summary>
		public void ClearValues() {
			_columnValues.Values.ForEach(column => {
				column.ClearValue();
			});
		}

		/// <summary>
		/// Возвращает значение по указанному ключу <paramref name="name"/>.
		/// </summary>
		/// <param name="name">Ключ.</param>
		/// <param name="value">Возвращаемое значение.</param>
		public bool TryGetValue<TValue>(string name, out TValue value) {
			value = default(TValue);
			if (!_columnValues.TryGetValue(name, out EntityColumnValue columnValue)) {
				return false;
			}
			// This returns true even for a stored null. It throws when the value is not loaded,
			// because Value is read directly.
			value = DataTypeUtilities.ValueAsType<TValue>(columnValue.Value);
			return true;
		}
		#endregion
	}
}
