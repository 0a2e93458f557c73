using System;
using System.Collections.Specialized;
using System.Text;
using System.Globalization;
using DorraVex.Core.DI;
using DorraVex.Common;
using DorraVex.Core.Entities;

namespace DorraVex.Core.DB
{
	/// <summary>
	/// Base for engines that read database metadata properties for entity schemas, columns, indexes
	/// and constraints, and match them back to schemas by identifier or by name.
	/// </summary>
	public abstract class DBMetaEngine
	{
		/// <summary>
		/// Metadata property holding the schema name; FindByProperties falls back to it when the
		/// identifier property is absent or differs.
		/// </summary>
		internal const string SchemaNamePropertyName = "TS.EntitySchemaName";
		private UserConnection _userConnection;
		private DBEngine _dbEngine;
		private DBMetaScript _dbMetaScript;
		private DBSecurityEngine _dbSecurityEngine;
		private GuidDBMetaTypeConverter _guidDBMetaTypeConverter;

		/// <summary>
		/// UserConnection
		/// </summary>
		protected UserConnection UserConnection {
			get {
				return _userConnection;
			}
			set {
				_userConnection = value;
			}
		}

		/// <summary>
		/// DBEngine
		/// </summary>
		protected DBEngine DBEngine {
			get {
				// Resolved lazily on first use, so UserConnection must be set through Initialize
				// before any derived code touches this property.
				return _dbEngine ?? (_dbEngine = UserConnection.DBEngine);
			}
		}

		/// <summary>
		/// DBMetaScript
		/// </summary>
		protected DBMetaScript DBMetaScript {
			get {
				return _dbMetaScript ?? (_dbMetaScript = UserConnection.DBMetaScript);
			}
		}

		/// <summary>
		/// DBSecurityEngine
		/// </summary>
		protected DBSecurityEngine DBSecurityEngine {
			get {
				return _dbSecurityEngine ?? (_dbSecurityEngine = UserConnection.DBSecurityEngine);
			}
		}

		/// <summary>
		/// GuidDBMetaTypeConverter
		/// </summary>
		protected GuidDBMetaTypeConverter GuidDBMetaTypeConverter {
			get {
				return _guidDBMetaTypeConverter ?? (_guidDBMetaTypeConverter = new GuidDBMetaTypeConverter());
			}
		}

		/// <summary>
		/// Создает экземпляр <see cref="DBMetaAction"/>.
		/// </summary>
		/// <param name="entitySchema">Схема объекта.</param>
		/// <param name="propertyName">Название свойства метаданных.</param>
		/// <returns>Экземпляр <see cref="DBMetaAction"/>.</returns>
		private DBMetaAction CreateMetaInfoItemAction(EntitySchema entitySchema, string propertyName) {
			var metaInfoItemAction = new DBMetaAction(UserConnection, entitySchema);
			// The localized template is expected to contain a {0} placeholder that receives the
			// metadata property name.
			var caption = (string)new LocalizableString("DorraVex.Core", "DBMetaEngine.PropertyCaption");
			caption = string.Format(CultureInfo.CurrentCulture, caption, propertyName);
			metaInfoItemAction.Caption = caption;
			// The same formatted text is used for both the full and the short caption.
			metaInfoItemAction.ShortCaption = caption;
			return metaInfoItemAction;
		}

		/// <summary>
		/// Читает свойства метаданных <see cref="DBMetaProperty"/>
		/// </summary>
		/// <param name="action">Действие схемы объекта</param>
		/// <returns>Коллекция свойств метаданных</returns>
		protected abstract DBMetaPropertyCollection ReadMetaPropertiesByUId(EntitySchemaAction action);

		/// <summary>
		/// Читает свойства метаданных <see cref="DBMetaProperty"/>
		/// </summary>
		/// <param name="action">Действие столбца схемы</param>
		/// <returns>Коллекция свойств метаданных</returns>
		protected abstract DBMetaPropertyCollection ReadMetaPropertiesByUId(ColumnAction action);

		/// <summary>
		/// Читает свойства метаданных <see cref="DBMetaProperty"/>
		/// </summary>
		/// <param name="action">Действие индекса</param>
		/// <returns>Коллекция свойств метаданных</returns>
		protected abstract DBMetaPropertyCollection ReadMetaPropertiesByUId(IndexAction action);

		/// <summary>
		/// Читает свойства метаданных <see cref="DBMetaProperty"/>
		/// </summary>
		/// <param name="action">Действие первичного и внешних ключей и значения по умолчанию</param>
		/// <returns>Коллекция свойств метаданных</returns>
		protected abstract DBMetaPropertyCollection ReadMetaPropertiesById(ConstraintAction action);

		internal abstract void ClearDbMetaInfoCache();

		internal abstract void InitializeDbMetaInfoCache(System.Collections.Generic.IEnumerable<string> schemaNames);

		internal abstract void InitializeDbMetaInfoCache(System.Collections.Generic.IEnumerable<System.Guid> schemaUIds);

		public abstract DBMetaAction CreateMetaPropertyGroupAction(EntitySchemaAction action);

		public abstract DBMetaAction CreateMetaPropertyGroupAction(ColumnAction action);

		/// <summary>
		/// Создает группу действий <see cref="DBMetaActionCollection"/> для сущности.
		/// </summary>
		/// <param name="action">Действие сущности.</param>
		/// <returns>Группа действий <see cref="DBMetaActionCollection"/>.</returns>
		public virtual DBMetaAction CreateMetaPropertyGroupAction(IndexAction action) {
			// Returns null by default; callers must handle null unless a derived engine overrides
			// this.
			return null;
		}

		/// <summary>
		/// Создает группу действий <see cref="DBMetaActionCollection"/> для сущности.
		/// </summary>
		/// <param name="action">Действие сущности.</param>
		/// <returns>Группа действий <see cref="DBMetaActionCollection"/>.</returns>
		public virtual DBMetaAction CreateMetaPropertyGroupAction(PrimaryKeyAction action) {
			return null;
		}

		/// <summary>
		/// Создает группу действий <see cref="DBMetaActionCollection"/> для сущности.
		/// </summary>
		/// <param name="action">Действие сущности.</param>
		/// <returns>Группа действий <see cref="DBMetaActionCollection"/>.</returns>
		public virtual DBMetaAction CreateMetaPropertyGroupAction(ForeignKeyAction action) {
			return null;
		}

		/// <summary>
		/// Создает группу действий <see cref="DBMetaActionCollection"/> для сущности.
		/// </summary>
		/// <param name="action">Действие сущности.</param>
		/// <returns>Группа действий <see cref="DBMetaActionCollection"/>.</returns>
		public virtual DBMetaAction CreateMetaPropertyGroupAction(DefValueAction action) {
			return null;
		}

		public abstract DBMetaPropertyCollection ReadMetaPropertiesByName(EntitySchemaAction action);

		public abstract DBMetaPropertyCollection ReadMetaPropertiesByName(ColumnAction action);

		public abstract DBMetaPropertyCollection ReadMetaPropertiesByName(IndexAction action);

		public abstract DBMetaPropertyCollection ReadMetaPropertiesByName(ConstraintAction action);

		/// <summary>
		/// Создает действие в соответствии с типом действия (добавление, удаление, изменение).
		/// </summary>
		/// <param name="actionModifyType">Тип действия (идентификатор).</param>
		/// <param name="action">Действие объекта схемы.</param>
		/// <param name="property">Свойство метаданных.</param>
		/// <returns>Действие в соответствии с типом действия (добавление, удаление, изменение).</returns>
		public virtual DBMetaAction CreateMetaInfoItemAction(ActionModifyType actionModifyType, EntitySchemaAction action,
				DBMetaProperty property) {
			return CreateMetaInfoItemAction(action.EntitySchema, property.Name);
		}

		/// <summary>
		/// Создает действие в соответствии с типом действия (добавление, удаление, изменение).
		/// </summary>
		/// <param name="actionModifyType">Тип действия (идентификатор).</param>
		/// <param name="action">Действие объекта схемы.</param>
		/// <param name="property">Свойство метаданных.</param>
		/// <returns>Действие в соответствии с типом действия (добавление, удаление, изменение).</returns>
		public virtual DBMetaAction CreateMetaInfoItemAction(ActionModifyType actionModifyType, ColumnAction action,
				DBMetaProperty property) {
			return CreateMetaInfoItemAction(action.EntitySchema, property.Name);
		}

		/// <summary>
		/// Создает действие в соответствии с типом действия (добавление, удаление, изменение).
		/// </summary>
		/// <param name="actionModifyType">Тип действия (идентификатор).</param>
		/// <param name="action">Действие объекта схемы.</param>
		/// <param name="property">Свойство метаданных.</param>
		/// <returns>Действие в соответствии с типом действия (добавление, удаление, изменение).</returns>
		public virtual DBMetaAction CreateMetaInfoItemAction(ActionModifyType actionModifyType, IndexAction action,
				DBMetaProperty property) {
			return CreateMetaInfoItemAction(action.EntitySchema, property.Name);
		}

		/// <summary>
		/// Создает действие в соответствии с типом действия (добавление, удаление, изменение).
		/// </summary>
		/// <param name="actionModifyType">Тип действия (идентификатор).</param>
		/// <param name="action">Действие объекта схемы.</param>
		/// <param name="property">Свойство метаданных.</param>
		/// <returns>Действие в соответствии с типом действия (добавление, удаление, изменение).</returns>
		public virtual DBMetaAction CreateMetaInfoItemAction(ActionModifyType actionModifyType, ConstraintAction action,
				DBMetaProperty property) {
			return CreateMetaInfoItemAction(action.EntitySchema, property.Name);
		}

		/// <summary>
		/// Выполняет проверку на null. Если аргумент равен null, то генерирует исключение <see cref="System.ArgumentNullException"/>.
		/// </summary>
		/// <param name="value">Проверяемый объект.</param>
		/// <param name="name">Имя параметра, который необходимо проверять.</param>
		/// <exception cref="ArgumentNullException">Исключение генерируется, если аргумент равен null.</exception>
		protected void CheckIsArgumentNull(object value, string name) {
			if (value == null) {
				throw new ArgumentNullException(name);
			}
		}

		/// <summary>
		/// Выполняет проверку на значение Null или empty. Если аргумент равен Null или empty,
		/// то генерирует исключение <see cref="Common.ArgumentNullOrEmptyException"/>.
		/// </summary>
		/// <param name="value">Проверяемый объект.</param>
		/// <param name="name">Имя параметра, который необходимо проверять.</param>
		/// <exception cref="Common.ArgumentNullOrEmptyException">Исключение генерируется, если аргумент равен Null или empty.</exception>
		protected void CheckIsArgumentNullOrEmpty(string value, string name) {
			if (string.IsNullOrEmpty(value)) {
				throw new Common.ArgumentNullOrEmptyException(name);
			}
		}

		/// <summary>
		/// Выполняет проверку типа. Если типы равны, генерирует исключение.
		/// </summary>
		/// <param name="type">Проверяемый объект.</param>
		/// <param name="notSupportedType">Тип, который необходимо проверять.</param>
		/// <exception cref="Common.UnsupportedTypeException">Исключение генерируется, если типы равны.</exception>
		protected void CheckIsArgumentTypeNotSupported(object type, object notSupportedType) {
			// Compares by reference, so boxed values that are equal but distinct objects do not
			// raise the exception.
			if (type == notSupportedType) {
				throw new Common.UnsupportedTypeException(
					(string)new LocalizableString("DorraVex.Core", "DBMetaEngine.Exception.Unsupported.ArgumentType"),
					type.ToString(), "metaInfoItemType");
			}
		}

		/// <summary>
		/// Генерирует исключение с типом неподдерживаемого действия.
		/// </summary>
		/// <param name="actionModifyType">Тип - действие с изменением.</param>
		/// <exception cref="Common.UnsupportedTypeException">Выбрасывает исключение неподдерживаемого типа.</exception>
		public static void RaiseUnsupportedActionModifyTypeException(ActionModifyType actionModifyType) {
			// Always throws, so code after a call to this method is never reached.
			throw new Common.UnsupportedTypeException(
				(string)new LocalizableString("DorraVex.Core", "DBMetaEngine.Exception.Unsupported.ActionModifyType"),
				actionModifyType.ToString());
		}

		/// <summary>
		/// Возвращает свойства метаданных <see cref="DBMetaProperty"/> действия (<see cref="EntitySchemaAction"/>) объекта схемы <see cref="EntitySchema"/>.
		/// </summary>
		/// <param name="action">Действие объекта схемы.</param>
		/// <returns>Свойства метаданных <see cref="DBMetaProperty"/> действия (<see cref="EntitySchemaAction"/>) объекта схемы <see cref="EntitySchema"/>.</returns>
		public DBMetaPropertyCollection ReadMetaProperties(EntitySchemaAction action) {
			// Identifier lookup runs first; name lookup is only a fallback when it returns an
			// empty collection, so a non-empty result by identifier always wins.
			CheckIsArgumentNull(action, "action");
			var properties = ReadMetaPropertiesByUId(action);
			if (properties.Count == 0) {
				properties = ReadMetaPropertiesByName(action);
			}
			return properties;
		}

		/// <summary>
		/// Возвращает свойства метаданных <see cref="DBMetaProperty"/> действия (<see cref="ColumnAction"/>) столбца схемы <see cref="EntitySchemaColumn"/>.
		/// </summary>
		/// <param name="action">Действие столбца схемы.</param>
		/// <returns>Свойства метаданных <see cref="DBMetaProperty"/> действия (<see cref="ColumnAction"/>) столбца схемы <see cref="EntitySchemaColumn"/>.</returns>
		public DBMetaPropertyCollection ReadMetaProperties(ColumnAction action) {
			CheckIsArgumentNull(action, "action");
			var properties = ReadMetaPropertiesByUId(action);
			if (properties.Count == 0) {
				properties = ReadMetaPropertiesByName(action);
			}
			return properties;
		}

		/// <summary>
		/// Возвращает свойства метаданных <see cref="DBMetaProperty"/> действия (<see cref="IndexAction"/>) индекса <see cref="EntitySchemaIndex"/>.
		/// </summary>
		/// <param name="action">Действие индекса.</param>
		/// <returns>Свойства метаданных <see cref="DBMetaProperty"/> действия (<see cref="IndexAction"/>) индекса <see cref="EntitySchemaIndex"/>.</returns>
		public DBMetaPropertyCollection ReadMetaProperties(IndexAction action) {
			CheckIsArgumentNull(action, "action");
			var properties = ReadMetaPropertiesByUId(action);
			if (properties.Count == 0) {
				properties = ReadMetaPropertiesByName(action);
			}
			return properties;
		}

		/// <summary>
		/// Возвращает свойства метаданных <see cref="DBMetaProperty"/> действия (<see cref="ConstraintAction"/>) первичного и внешних ключей и значения по умолчанию.
		/// </summary>
		/// <param name="action">Действие первичного и внешних ключей и значения по умолчанию.</param>
		/// <returns>Свойства метаданных <see cref="DBMetaProperty"/> действия (<see cref="ConstraintAction"/>) первичного и внешних ключей и значения по умолчанию.</returns>
		public DBMetaPropertyCollection ReadMetaProperties(ConstraintAction action) {
			CheckIsArgumentNull(action, "action");
			// Constraints are looked up by Id rather than UId, but the same fallback to name
			// applies.
			var properties = ReadMetaPropertiesById(action);
			if (properties.Count == 0) {
				properties = ReadMetaPropertiesByName(action);
			}
			return properties;
		}

		/// <summary>
		/// Инициализирует DBMetaEngine.
		/// </summary>
		/// <param name="userConnection"><see cref="UserConnection"/>.</param>
		public virtual void Initialize(UserConnection userConnection) {
			// Only stores the connection; the lazily cached engines are not reset, so calling this
			// again after they were read keeps the old ones.
			_userConnection = userConnection;
		}

		#region ChangeCaption

		/// <summary>
		/// Packs captions as "culture|text" pairs joined by commas, e.g. {en-US: Name, ru-RU: Имя}
		/// gives "en-US|Name,ru-RU|Имя". StringDictionary keys come back lowercased, and the order
		/// of pairs is not fixed.
		/// </summary>
		public string GetCaptionProperties(StringDictionary captions) {
			CheckIsArgumentNull(captions, "captions");
			var keys = captions.Keys;
			var buffer = new StringBuilder();
			foreach (string key in keys) {
				// Adds the separator only when the buffer already holds text, so there is no
				// leading comma.
				StringUtilities.AppendIfNotEmpty(buffer, ",");
				buffer.Append(key);
				buffer.Append("|");
				buffer.Append(captions[key]);
			}
			return buffer.ToString();
		}

		/// <summary>
		/// Reverses GetCaptionProperties; captions containing ',' or '|' cannot round-trip.
		/// </summary>
		public StringDictionary GetCaptions(string captionProperties) {
			CheckIsArgumentNullOrEmpty(captionProperties, "captionProperties");
			var captionsArray = captionProperties.Split(',');
			var captions = new StringDictionary();
			foreach (string captionString in captionsArray) {
				var captionArray = captionString.Split('|');
				// A pair without '|' throws IndexOutOfRangeException, and a repeated culture key
				// throws ArgumentException from Add.
				captions.Add(captionArray[0], captionArray[1]);
			}
			return captions;
		}

		public string GetCurrentCaption(StringDictionary captions) {
			if (captions == null) {
				return null;
			}
			// StringDictionary lookup ignores case, so "en-US" matches a stored "en-us".
			var currentLanguage = GeneralResourceStorage.CurrentCulture.Name;
			// Returns null both for null input and when the current culture has no caption.
			return captions.ContainsKey(currentLanguage) ? captions[currentLanguage] : null;
		}

		#endregion

		#region Find

		/// <summary>
		/// Matches only non-virtual schemas whose metadata has action type "Schema"; then the
		/// identifier or the exact ordinal name must match.
		/// </summary>
		public bool FindByProperties(DBMetaPropertyCollection properties, EntitySchema entitySchema) {
			CheckIsArgumentNull(properties, "properties");
			CheckIsArgumentNull(entitySchema, "entitySchema");
			var metaPropertyActionType = properties.FindByName("TS.ActionType");
			if (entitySchema.IsVirtual || metaPropertyActionType == null) {
				return false;
			}
			if (string.CompareOrdinal(metaPropertyActionType.Value, "Schema") != 0) {
				return false;
			}
			var metaPropertySchemaUId = properties.FindByName("TS.EntitySchema.UId");
			var metaPropertySchemaName = properties.FindByName(SchemaNamePropertyName);
			// The identifier is checked first; a stored UId that is not a valid Guid throws
			// FormatException instead of falling through to the name check.
			return (metaPropertySchemaUId != null && new Guid(metaPropertySchemaUId.Value) == entitySchema.UId)
				|| (metaPropertySchemaName != null &&
					string.CompareOrdinal(metaPropertySchemaName.Value, entitySchema.Name) == 0);
		}

		/// <summary>
		/// Same rules as the schema overload, but the action type must be "Column" and the name is
		/// compared with ColumnValueName.
		/// </summary>
		public bool FindByProperties(DBMetaPropertyCollection properties, EntitySchemaColumn entitySchemaColumn) {
			CheckIsArgumentNull(properties, "properties");
			CheckIsArgumentNull(entitySchemaColumn, "entitySchemaColumn");
			var metaPropertyActionType = properties.FindByName("TS.ActionType");
			if (entitySchemaColumn.IsVirtual || metaPropertyActionType == null) {
				return false;
			}
			if (string.CompareOrdinal(metaPropertyActionType.Value, "Column") != 0) {
				return false;
			}
			var metaPropertyColumnUId = properties.FindByName("TS.EntitySchemaColumn.UId");
			var metaPropertyColumnName = properties.FindByName("TS.ColumnName");
			return (metaPropertyColumnUId != null && new Guid(metaPropertyColumnUId.Value) == entitySchemaColumn.UId)
				|| (metaPropertyColumnName != null &&
					string.CompareOrdinal(metaPropertyColumnName.Value, entitySchemaColumn.ColumnValueName) == 0);
		}

		/// <summary>
		/// Returns true on the first matching column; an empty collection gives false. Properties
		/// are checked for null only once a column exists.
		/// </summary>
		public bool FindByProperties(DBMetaPropertyCollection properties, EntitySchemaColumnCollection columns) {
			CheckIsArgumentNull(columns, "columns");
			foreach (var column in columns) {
				if (FindByProperties(properties, column)) {
					return true;
				}
			}
			return false;
		}

		#endregion
	}
}
