namespace DorraVex.Core.DB
{

	#region Class: ModifyColumnTypeValidateAction

	/// <summary>
	/// Action that checks that the column data can take the new column type.
	/// </summary>
	public class ModifyColumnTypeValidateAction : ValidateAction
	{

		#region Constructors: Public

		public ModifyColumnTypeValidateAction(UserConnection userConnection) : base(userConnection) {
		}

		public ModifyColumnTypeValidateAction(ModifyColumnTypeValidateAction source) : base(source) {
		}

		#endregion

		#region Methods: Protected

		protected override ActionTypeOrder GetActionTypeOrder() {
			return ActionTypeOrder.ModifyColumnTypeValidate;
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new ModifyColumnTypeValidateAction(this);
		}

		#endregion

	}

	#endregion

}
