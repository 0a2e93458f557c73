namespace DorraVex.Core.DB
{
	using DorraVex.Core.Entities;

	#region Class: SetColumnValueAction

	/// <summary>
	/// Action that sets a value to the records of a table column.
	/// </summary>
	public class SetColumnValueAction : BaseColumnDBMetaPropertyAction
	{

		#region Fields: Private

		private object _value;
		private bool _isValueSet;

		#endregion

		#region Constructors: Public

		public SetColumnValueAction(UserConnection userConnection, EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn)
			: base(userConnection, entitySchema, entitySchemaColumn) {
			ActionType = ActionType.Query;
		}

		public SetColumnValueAction(SetColumnValueAction source) : base(source) {
			OperationType = source.OperationType;
			CheckedValue = source.CheckedValue;
			_value = source._value;
			_isValueSet = source._isValueSet;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Value that the action sets.
		/// </summary>
		public SetColumnValueActionType OperationType {
			get;
			set;
		}

		/// <summary>
		/// Value or condition that selects the records to change.
		/// </summary>
		public object CheckedValue {
			get;
			set;
		}

		/// <summary>
		/// New column value. When not set, the constant default value of the column for
		/// <see cref="SetColumnValueActionType.SetDefValue"/> and null otherwise.
		/// </summary>
		public object Value {
			get {
				if (_isValueSet) {
					return _value;
				}
				if (OperationType != SetColumnValueActionType.SetDefValue) {
					return null;
				}
				EntitySchemaColumn column = EntitySchemaColumn;
				if (column == null || !column.HasDefValue || !column.DefValue.IsConstantValue) {
					return null;
				}
				return column.DefValue.Value;
			}
			set {
				_value = value;
				_isValueSet = true;
				QueryParametersChanged = true;
			}
		}

		#endregion

		#region Methods: Protected

		protected override string GetCaptionResourceItemText() {
			return "DBMetaScript.SetColumnValueAction." + OperationType.ToString() + "Caption";
		}

		protected override string GetShortCaptionResourceItemText() {
			return "DBMetaScript.SetColumnValueAction." + OperationType.ToString() + "ShortCaption";
		}

		protected override ActionTypeOrder GetActionTypeOrder() {
			return ActionTypeOrder.ModifyColumnData;
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SetColumnValueAction(this);
		}

		#endregion

	}

	#endregion

}
