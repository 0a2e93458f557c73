/*
 * Represents a database change on a single table column. It tags itself with the Column action
 * type and stores its meta description in a column comment. It also maps its modify type onto the
 * column steps of the execution order.
 */
namespace DorraVex.Core.DB
{
	using DorraVex.Core.Entities;

	#region Class: ColumnAction

	/// <summary>
	/// Action on a table column.
	/// </summary>
	public class ColumnAction : BaseColumnDBMetaPropertyAction
	{

		#region Constructors: Public

		public ColumnAction(UserConnection userConnection, EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn)
			: base(userConnection, entitySchema, entitySchemaColumn) {
			ActionType = ActionType.Column;
		}

		public ColumnAction(ColumnAction source) : base(source) {
		}

		#endregion

		#region Properties: Public

		public override DBMetaInfoItemDestinationType DestinationType {
			get {
				return DBMetaInfoItemDestinationType.Column;
			}
		}

		#endregion

		#region Methods: Protected

		protected override ActionTypeOrder GetActionTypeOrder() {
			// Rename gives RenameColumn (80), which sorts before CreateColumn (120) and before
			// DeleteColumn (190) for Delete. Every modify type not matched by the switch, Create
			// included, gets CreateColumn.
			return GetActionTypeOrder(ActionModifyType, ActionTypeOrder.CreateColumn, ActionTypeOrder.EditColumn,
				ActionTypeOrder.RenameColumn, ActionTypeOrder.DeleteColumn);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new ColumnAction(this);
		}

		#endregion

	}

	#endregion

}
