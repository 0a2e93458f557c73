namespace DorraVex.Core.DB
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using DorraVex.Common;

	#region Class: QueryParameterCollection

	/// <summary>
	/// Коллекция параметров запроса.
	/// </summary>
	public class QueryParameterCollection : Collection<QueryParameter>, ICloneable
	{

		#region Constants: Private

		private const string AutoNamePrefix = "P";

		#endregion

		#region Fields: Private

		private IParametrizedQuery _parentParametrizedQuery;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создаёт пустую коллекцию параметров.
		/// </summary>
		public QueryParameterCollection() {
		}

		/// <summary>
		/// Создаёт копию коллекции параметров.
		/// </summary>
		/// <param name="source">Исходная коллекция.</param>
		public QueryParameterCollection(QueryParameterCollection source) {
			foreach (QueryParameter parameter in source) {
				Add(new QueryParameter(parameter));
			}
			_parentParametrizedQuery = source._parentParametrizedQuery;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Запрос, которому принадлежат параметры. Присваивается также каждому параметру коллекции.
		/// </summary>
		public IParametrizedQuery ParentParametrizedQuery {
			get { return _parentParametrizedQuery; }
			set {
				_parentParametrizedQuery = value;
				foreach (QueryParameter parameter in this) {
					parameter.ParentParametrizedQuery = value;
				}
			}
		}

		#endregion

		#region Methods: Private

		private static bool IsSameParameter(QueryParameter parameter, QueryParameter otherParameter) {
			if (ReferenceEquals(parameter, otherParameter)) {
				return true;
			}
			// Generated names are not the user's: they are compared by reference only.
			return !parameter.IsAutoName && !otherParameter.IsAutoName && parameter.Equals(otherParameter);
		}

		private bool ContainsParameter(QueryParameter parameter) {
			foreach (QueryParameter item in this) {
				if (IsSameParameter(item, parameter)) {
					return true;
				}
			}
			return false;
		}

		private bool ContainsReference(QueryParameter parameter) {
			foreach (QueryParameter item in this) {
				if (ReferenceEquals(item, parameter)) {
					return true;
				}
			}
			return false;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Вставляет параметр и задаёт ему запрос коллекции.
		/// </summary>
		protected override void InsertItem(int index, QueryParameter item) {
			if (item != null && _parentParametrizedQuery != null) {
				item.ParentParametrizedQuery = _parentParametrizedQuery;
			}
			base.InsertItem(index, item);
		}

		/// <summary>
		/// Заменяет параметр и задаёт ему запрос коллекции.
		/// </summary>
		protected override void SetItem(int index, QueryParameter item) {
			if (item != null && _parentParametrizedQuery != null) {
				item.ParentParametrizedQuery = _parentParametrizedQuery;
			}
			base.SetItem(index, item);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Добавляет параметр с именем и значением.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		/// <returns>Добавленный параметр.</returns>
		public QueryParameter Add(string name, object value) {
			var parameter = new QueryParameter(name, value);
			Add(parameter);
			return parameter;
		}

		/// <summary>
		/// Добавляет параметр с именем, значением и типом значения.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		/// <param name="valueType">Тип значения.</param>
		/// <returns>Добавленный параметр.</returns>
		public QueryParameter Add(string name, object value, DataValueType valueType) {
			var parameter = new QueryParameter(name, value, valueType);
			Add(parameter);
			return parameter;
		}

		/// <summary>
		/// Добавляет параметр с именем, значением и именем типа значения.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		/// <param name="valueTypeName">Имя типа значения.</param>
		/// <returns>Добавленный параметр.</returns>
		public QueryParameter Add(string name, object value, string valueTypeName) {
			var parameter = new QueryParameter(name, value, valueTypeName);
			Add(parameter);
			return parameter;
		}

		/// <summary>
		/// Добавляет выходной параметр.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <param name="valueTypeName">Имя типа значения.</param>
		/// <returns>Добавленный параметр.</returns>
		public QueryParameter AddOut(string name, string valueTypeName) {
			var parameter = new QueryParameter(name, null, valueTypeName) {
				Direction = ParameterDirection.Output
			};
			Add(parameter);
			return parameter;
		}

		/// <summary>
		/// Добавляет параметры, которых ещё нет в коллекции (тот же объект не добавляется дважды).
		/// </summary>
		/// <param name="parameters">Параметры.</param>
		public void AddRange(IEnumerable<QueryParameter> parameters) {
			foreach (QueryParameter parameter in parameters) {
				if (!ContainsReference(parameter)) {
					Add(parameter);
				}
			}
		}

		/// <summary>
		/// Добавляет параметр, если в коллекции нет его же или параметра с тем же именем.
		/// </summary>
		/// <param name="parameter">Параметр.</param>
		/// <returns>True, если параметр добавлен.</returns>
		public bool AddIfNotExists(QueryParameter parameter) {
			if (parameter == null || ContainsParameter(parameter)) {
				return false;
			}
			Add(parameter);
			return true;
		}

		/// <summary>
		/// Добавляет параметры, которых нет в коллекции.
		/// </summary>
		/// <param name="parameters">Параметры.</param>
		public void AddRangeIfNotExists(IEnumerable<QueryParameter> parameters) {
			if (parameters == null) {
				return;
			}
			foreach (QueryParameter parameter in parameters) {
				AddIfNotExists(parameter);
			}
		}

		/// <summary>
		/// Ищет параметр по имени без учёта регистра.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <returns>Параметр или null, если он не найден.</returns>
		public QueryParameter FindByName(string name) {
			foreach (QueryParameter parameter in this) {
				if (string.Equals(parameter.Name, name, StringComparison.OrdinalIgnoreCase)) {
					return parameter;
				}
			}
			return null;
		}

		/// <summary>
		/// Возвращает параметр по имени.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <returns>Параметр.</returns>
		public QueryParameter GetByName(string name) {
			QueryParameter parameter = FindByName(name);
			if (parameter == null) {
				throw new ItemNotFoundException(new LocalizableString("DorraVex.Core",
					"QueryParameterCollection.Exception.ParameterByNameNotFound"), name);
			}
			return parameter;
		}

		/// <summary>
		/// Удаляет параметры, добавленные из выражений запроса.
		/// </summary>
		public void ResetParameters() {
			for (int i = Count - 1; i >= 0; i--) {
				if (this[i].IsAutoAdded) {
					RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Задаёт имена параметрам без имени и параметрам, имя которых повторяется.
		/// </summary>
		public void GenerateUniqueNames() {
			var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			var parametersToName = new List<QueryParameter>();
			foreach (QueryParameter parameter in this) {
				if (parameter.IsAutoName || string.IsNullOrEmpty(parameter.Name) || !usedNames.Add(parameter.Name)) {
					parametersToName.Add(parameter);
				}
			}
			int counter = 0;
			foreach (QueryParameter parameter in parametersToName) {
				string name;
				do {
					name = AutoNamePrefix + ++counter;
				} while (usedNames.Contains(name));
				usedNames.Add(name);
				parameter.Name = name;
				parameter.IsAutoName = true;
			}
		}

		/// <summary>
		/// Возвращает имя, которого нет среди имён параметров коллекции: само имя или имя с номером.
		/// </summary>
		/// <param name="name">Исходное имя.</param>
		/// <returns>Уникальное имя.</returns>
		public string GenerateUniqueName(string name) {
			string uniqueName = name;
			int counter = 0;
			while (FindByName(uniqueName) != null) {
				uniqueName = name + ++counter;
			}
			return uniqueName;
		}

		/// <summary>
		/// Создаёт копию коллекции.
		/// </summary>
		/// <returns>Копия коллекции.</returns>
		public object Clone() {
			return new QueryParameterCollection(this);
		}

		#endregion

	}

	#endregion

}
