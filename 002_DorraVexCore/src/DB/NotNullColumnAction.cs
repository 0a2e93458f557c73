namespace DorraVex.Core.DB
{
	using DorraVex.Core.Entities;

	#region Class: NotNullColumnAction

	/// <summary>
	/// Action that sets or drops the not null constraint of a table column.
	/// </summary>
	public class NotNullColumnAction : ColumnAction
	{

		#region Constructors: Public

		public NotNullColumnAction(UserConnection userConnection, EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn)
			: base(userConnection, entitySchema, entitySchemaColumn) {
		}

		public NotNullColumnAction(NotNullColumnAction source) : base(source) {
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new NotNullColumnAction(this);
		}

		#endregion

	}

	#endregion

}
