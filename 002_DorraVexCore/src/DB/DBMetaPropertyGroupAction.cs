namespace DorraVex.Core.DB
{

	#region Class: DBMetaPropertyGroupAction

	/// <summary>
	/// Group of the actions that save the meta properties of an action object.
	/// </summary>
	public class DBMetaPropertyGroupAction : GroupAction
	{

		#region Constructors: Public

		public DBMetaPropertyGroupAction(DBMetaPropertyAction action)
			: base(action.UserConnection, action.EntitySchema,
				(action as BaseColumnDBMetaPropertyAction)?.EntitySchemaColumn) {
			ActionType = ActionType.DBMetaInfoItem;
			Action = action;
		}

		public DBMetaPropertyGroupAction(DBMetaPropertyGroupAction source) : base(source) {
			Action = source.Action;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Action whose meta properties the group saves.
		/// </summary>
		public DBMetaPropertyAction Action {
			get;
			private set;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The meta properties are saved right after the action that they describe.
		/// </summary>
		protected override ActionTypeOrder GetActionTypeOrder() {
			return Action.ActionTypeOrder + 1;
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new DBMetaPropertyGroupAction(this);
		}

		#endregion

	}

	#endregion

}
