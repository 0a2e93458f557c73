/*
 * Describes one trigger change in a schema's database metadata, holding the trigger's events, name
 * and body. Its caption keys and ordering depend on whether the change deletes the trigger. The
 * copy constructor and Clone copy these three values on top of what the base copies. Compare uses
 * the same three values.
 */
namespace DorraVex.Core.DB
{
	using DorraVex.Core.Entities;

	#region Class: TriggerAction

	/// <summary>
	/// Action on a table trigger.
	/// </summary>
	public class TriggerAction : DBMetaAction
	{

		#region Constructors: Public

		public TriggerAction(UserConnection userConnection, EntitySchema entitySchema)
			: base(userConnection, entitySchema) {
			// Caption keys below embed this action type.
			ActionType = ActionType.Trigger;
		}

		public TriggerAction(TriggerAction source) : base(source) {
			TriggerType = source.TriggerType;
			TriggerName = source.TriggerName;
			TriggerBody = source.TriggerBody;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Events on which the trigger fires.
		/// </summary>
		public TriggerType TriggerType {
			get;
			set;
		}

		/// <summary>
		/// Trigger name.
		/// </summary>
		public string TriggerName {
			get;
			set;
		}

		/// <summary>
		/// Trigger body.
		/// </summary>
		public string TriggerBody {
			get;
			set;
		}

		#endregion

		#region Methods: Protected

		protected override string GetCaptionResourceItemText() {
			// For a Delete modify type the key is "DBMetaAction.DeleteTriggerCaption".
			return "DBMetaAction." + ActionModifyType.ToString() + ActionType.ToString() + "Caption";
		}

		protected override string GetShortCaptionResourceItemText() {
			return "DBMetaAction." + ActionModifyType.ToString() + ActionType.ToString() + "ShortCaption";
		}

		protected override ActionTypeOrder GetActionTypeOrder() {
			// Only Delete sorts as DeleteTrigger, and every other modify type sorts as
			// CreateTrigger.
			return ActionModifyType == ActionModifyType.Delete
				? ActionTypeOrder.DeleteTrigger
				: ActionTypeOrder.CreateTrigger;
		}

		#endregion

		#region Methods: Public

		public override bool Compare(DBMetaAction instance) {
			var action = instance as TriggerAction;
			// The type test rejects null and other action kinds first. Names and bodies compare
			// ordinally and case-sensitively, and two nulls count as equal.
			return action != null && base.Compare(instance) && TriggerType == action.TriggerType &&
				string.Equals(TriggerName, action.TriggerName) && string.Equals(TriggerBody, action.TriggerBody);
		}

		public override object Clone() {
			return new TriggerAction(this);
		}

		#endregion

	}

	#endregion

}
