namespace DorraVex.Core.DB
{
	using System;
	using DorraVex.Common;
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
		/// Constraint name. When not set, the database object name made from the constraint prefix, the table
		/// schema and the column.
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
		/// Returns the database object name made from the prefix, the table schema and the column unique
		/// identifiers, or null when the schema or the column is unknown. A schema that extends its parent uses
		/// the table of the parent, so the parent identifier is taken.
		/// </summary>
		protected virtual string GetDefaultConstraintName() {
			EntitySchema entitySchema = EntitySchema;
			if (entitySchema == null || EntitySchemaColumn == null) {
				return null;
			}
			Guid schemaUId = entitySchema.ExtendParent ? entitySchema.ParentSchemaUId : entitySchema.UId;
			return DBUtilities.GetUniqueDBObjectName(GetConstraintNamePrefix(), schemaUId, EntitySchemaColumn.UId);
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
