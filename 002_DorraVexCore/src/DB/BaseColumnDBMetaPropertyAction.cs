/*
 * An abstract action that ties a column-bound database action to an entity schema column. Its
 * column name falls back to the column's value name when none is stored. Each setter raises
 * QueryParametersChanged. Compare extends the base check with column identity and the raw stored
 * names.
 */
namespace DorraVex.Core.DB
{
	using DorraVex.Core.Entities;

	#region Class: BaseColumnDBMetaPropertyAction

	/// <summary>
	/// The base class for actions on a database object bound to a table column.
	/// </summary>
	public abstract class BaseColumnDBMetaPropertyAction : DBMetaPropertyAction
	{

		#region Fields: Private

		private EntitySchemaColumn _entitySchemaColumn;
		private string _columnName;
		private string _oldColumnName;

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Leaves the column unset, so ColumnName needs either an explicit name or a later
		/// EntitySchemaColumn.
		/// </summary>
		protected BaseColumnDBMetaPropertyAction() {
		}

		protected BaseColumnDBMetaPropertyAction(UserConnection userConnection, EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn)
			: base(userConnection, entitySchema) {
			_entitySchemaColumn = entitySchemaColumn;
		}

		/// <summary>
		/// Copies the raw fields rather than the computed ColumnName, so a copy with no stored name
		/// still falls back to its own column.
		/// </summary>
		protected BaseColumnDBMetaPropertyAction(BaseColumnDBMetaPropertyAction source) : base(source) {
			_entitySchemaColumn = source._entitySchemaColumn;
			_columnName = source._columnName;
			_oldColumnName = source._oldColumnName;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Entity schema column.
		/// </summary>
		public EntitySchemaColumn EntitySchemaColumn {
			get {
				return _entitySchemaColumn;
			}
			set {
				_entitySchemaColumn = value;
				QueryParametersChanged = true;
			}
		}

		/// <summary>
		/// Column name. When not set, the column value name of the entity schema column.
		/// </summary>
		[DBMetaTypeProperty(DBMetaInfoItemType.Column | DBMetaInfoItemType.PrimaryKey |
			DBMetaInfoItemType.ForeignKey | DBMetaInfoItemType.DefValue)]
		public string ColumnName {
			get {
				// A null or empty stored name, for example one set to "", yields the column's
				// ColumnValueName instead.
				if (string.IsNullOrEmpty(_columnName)) {
					CheckIsActionRequiredPropertyNull(EntitySchemaColumn, "EntitySchemaColumn");
					return EntitySchemaColumn.ColumnValueName;
				}
				return _columnName;
			}
			set {
				_columnName = value;
				QueryParametersChanged = true;
			}
		}

		/// <summary>
		/// Column name before the action apply.
		/// </summary>
		public string OldColumnName {
			get {
				return _oldColumnName;
			}
			set {
				_oldColumnName = value;
				QueryParametersChanged = true;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Compares stored fields, not computed names: an action with no name and one named
		/// explicitly after the same column are not equal.
		/// </summary>
		public override bool Compare(DBMetaAction instance) {
			var action = instance as BaseColumnDBMetaPropertyAction;
			return action != null && base.Compare(instance) &&
				ReferenceEquals(_entitySchemaColumn, action._entitySchemaColumn) &&
				string.Equals(_columnName, action._columnName) &&
				string.Equals(_oldColumnName, action._oldColumnName);
		}

		#endregion

	}

	#endregion

}
