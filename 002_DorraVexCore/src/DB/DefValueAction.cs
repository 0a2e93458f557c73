/*
 * Describes one default value constraint change for a column. It names the constraint with the DF
 * prefix, carries the value to set, and reports its place in the action order by modify kind.
 */
namespace DorraVex.Core.DB
{
	using DorraVex.Core.Entities;

	#region Class: DefValueAction

	/// <summary>
	/// Action on a table default value constraint.
	/// </summary>
	public class DefValueAction : ConstraintAction
	{

		#region Constructors: Public

		public DefValueAction(UserConnection userConnection, EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn)
			: base(userConnection, entitySchema, entitySchemaColumn) {
			ActionType = ActionType.DefValue;
		}

		public DefValueAction(DefValueAction source) : base(source) {
			Value = source.Value;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Default value.
		/// </summary>
		public object Value {
			get;
			set;
		}

		#endregion

		#region Methods: Protected

		protected override string GetConstraintNamePrefix() {
			return "DF";
		}

		protected override ActionTypeOrder GetActionTypeOrder() {
			// The base helper picks one of the four orders by ActionModifyType; the first two are
			// both CreateDefValue, so those two kinds are ordered alike.
			return GetActionTypeOrder(ActionModifyType, ActionTypeOrder.CreateDefValue, ActionTypeOrder.CreateDefValue,
				ActionTypeOrder.RenameConstraint, ActionTypeOrder.DeleteDefValue);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new DefValueAction(this);
		}

		#endregion

	}

	#endregion

}
