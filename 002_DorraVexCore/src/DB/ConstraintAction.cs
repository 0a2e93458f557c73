namespace DorraVex.Core.DB
{
	using DorraVex.Core.Entities;

	#region Class: ConstraintAction

	/// <summary>
	/// The base class for actions on a table constraint bound to a column.
	/// </summary>
	public abstract class ConstraintAction : BaseColumnDBMetaPropertyAction
	{

		#region Fields: Private

		private string _constraintName;
		private string _oldConstraintName;

		#endregion

		#region Constructors: Protected

		protected ConstraintAction(UserConnection userConnection, EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn)
			: base(userConnection, entitySchema, entitySchemaColumn) {
		}

		protected ConstraintAction(ConstraintAction source) : base(source) {
			_constraintName = source._constraintName;
			_oldConstraintName = source._oldConstraintName;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Constraint name. When not set, the name made from the constraint prefix, the table name and the
		/// column name.
		/// </summary>
		[DBMetaTypeProperty(DBMetaInfoItemType.PrimaryKey | DBMetaInfoItemType.ForeignKey |
			DBMetaInfoItemType.DefValue)]
		public string ConstraintName {
			get {
				if (string.IsNullOrEmpty(_constraintName)) {
					return GetDefaultConstraintName();
				}
				return _constraintName;
			}
			set {
				_constraintName = value;
				QueryParametersChanged = true;
			}
		}

		/// <summary>
		/// Constraint name before the action apply.
		/// </summary>
		public string OldConstraintName {
			get {
				return _oldConstraintName;
			}
			set {
				_oldConstraintName = value;
				QueryParametersChanged = true;
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Returns the prefix of the default constraint name.
		/// </summary>
		protected abstract string GetConstraintNamePrefix();

		/// <summary>
		/// Returns the constraint name made from the prefix, the table name and the column name, or null
		/// when the table or the column is unknown.
		/// </summary>
		protected virtual string GetDefaultConstraintName() {
			if (EntitySchema == null || EntitySchemaColumn == null) {
				return null;
			}
			return GetConstraintNamePrefix() + EntitySchema.Name + EntitySchemaColumn.ColumnValueName;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Executes the action unless the configuration skips constraint actions.
		/// </summary>
		public override void Execute(ActionsConfig actionsConfig = ActionsConfig.Default) {
			if (actionsConfig.IsSetted(ActionsConfig.SkipConstraintAction)) {
				return;
			}
			base.Execute(actionsConfig);
		}

		public override bool Compare(DBMetaAction instance) {
			var action = instance as ConstraintAction;
			return action != null && base.Compare(instance) &&
				string.Equals(_constraintName, action._constraintName) &&
				string.Equals(_oldConstraintName, action._oldConstraintName);
		}

		#endregion

	}

	#endregion

}
