namespace DorraVex.Core.DB
{
	using System;
	using System.Data;
	using DorraVex.Common;

	#region Class: ValidateAction

	/// <summary>
	/// Action that validates the table data by its query before the structure changes. The query returns a
	/// <see cref="ValidateResult"/> value; the actions of the group run when it returns
	/// <see cref="ValidateResult.FirstChain"/>.
	/// </summary>
	public class ValidateAction : GroupAction
	{

		#region Constants: Private

		private const string ResultParameterName = "Result";

		#endregion

		#region Constructors: Public

		public ValidateAction(UserConnection userConnection) : base(userConnection) {
			ActionType = ActionType.Validate;
		}

		public ValidateAction(ValidateAction source) : base(source) {
		}

		#endregion

		#region Methods: Protected

		protected override string GetCaptionResourceItemText() {
			return "DBMetaAction." + ActionType.ToString() + "Caption";
		}

		protected override string GetShortCaptionResourceItemText() {
			return "DBMetaAction." + ActionType.ToString() + "ShortCaption";
		}

		protected override ActionTypeOrder GetActionTypeOrder() {
			return ActionTypeOrder.NotNullColumnValidate;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Runs the validation query. The result is the first value of the first row or, when the query returns
		/// no value, its output parameter "Result". No value at all reads as <see cref="ValidateResult.SecondChain"/>.
		/// </summary>
		public virtual ValidateResult Validate() {
			IParametrizedQuery query = Query;
			CheckIsActionRequiredPropertyNull(query, "Query");
			query.BuildParametersAsValue = false;
			object value = null;
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = QueryExecuteReader(dbExecutor)) {
					if (dataReader.Read() && dataReader.FieldCount > 0 && !dataReader.IsDBNull(0)) {
						value = dataReader.GetValue(0);
					}
				}
			}
			if (value == null && query.HasParameters) {
				value = query.Parameters.FindByName(ResultParameterName)?.Value;
			}
			if (value == null || value is DBNull) {
				return ValidateResult.SecondChain;
			}
			return (ValidateResult)Convert.ToInt32(value);
		}

		/// <summary>
		/// Validates the data and adds the validation message when the validation fails.
		/// </summary>
		public virtual bool Check(DBMetaScriptValidationMessageCollection messages) {
			if (Validate() != ValidateResult.Error) {
				return true;
			}
			messages.Add(MessageType.Error, this, ValidationMessage, ShortValidationMessage);
			return false;
		}

		/// <summary>
		/// Validates the data unless the configuration skips validation actions. A failed validation throws
		/// <see cref="DBMetaActionValidationException"/>; the first chain runs the actions of the group.
		/// </summary>
		public override void Execute(ActionsConfig actionsConfig = ActionsConfig.Default) {
			if (actionsConfig.IsSetted(ActionsConfig.SkipValidateAction) || !Selected || Executed) {
				return;
			}
			ValidateResult result = Validate();
			if (result == ValidateResult.Error) {
				throw new DBMetaActionValidationException(
					new DBMetaScriptValidationMessage(ValidationMessage, ShortValidationMessage) {
						Action = this
					});
			}
			if (result == ValidateResult.FirstChain) {
				ExecuteActions(actionsConfig);
			} else {
				Executed = true;
			}
		}

		public override object Clone() {
			return new ValidateAction(this);
		}

		#endregion

	}

	#endregion

}
