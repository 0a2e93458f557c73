/*
 * Describes an action on a table column's primary key: it marks its action type as PrimaryKey,
 * gives "PK" as its constraint name prefix and picks its execution order from its modify type.
 */
namespace DorraVex.Core.DB
{
	using DorraVex.Core.Entities;

	#region Class: PrimaryKeyAction

	/// <summary>
	/// Action on a table primary key.
	/// </summary>
	public class PrimaryKeyAction : ConstraintAction
	{

		#region Constructors: Public

		public PrimaryKeyAction(UserConnection userConnection, EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn)
			: base(userConnection, entitySchema, entitySchemaColumn) {
			ActionType = ActionType.PrimaryKey;
		}

		public PrimaryKeyAction(PrimaryKeyAction source) : base(source) {
		}

		#endregion

		#region Methods: Protected

		protected override string GetConstraintNamePrefix() {
			return "PK";
		}

		protected override ActionTypeOrder GetActionTypeOrder() {
			// The base helper picks one of these four orders by ActionModifyType; CreatePrimaryKey
			// is passed in both of the first two places.
			return GetActionTypeOrder(ActionModifyType, ActionTypeOrder.CreatePrimaryKey, ActionTypeOrder.CreatePrimaryKey,
				ActionTypeOrder.RenameConstraint, ActionTypeOrder.DeletePrimaryKey);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new PrimaryKeyAction(this);
		}

		#endregion

	}

	#endregion

}
