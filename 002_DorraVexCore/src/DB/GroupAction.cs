namespace DorraVex.Core.DB
{
	using DorraVex.Common;
	using DorraVex.Core.Entities;

	#region Class: GroupAction

	/// <summary>
	/// Action that runs a group of actions.
	/// </summary>
	public class GroupAction : DBMetaAction
	{

		#region Constants: Private

		private const string ResourceManagerName = "DorraVex.Core";

		#endregion

		#region Fields: Private

		private readonly DBMetaActionCollection _actions;
		private EntitySchemaColumn _entitySchemaColumn;
		private string _columnName;
		private string _validationMessage;
		private string _shortValidationMessage;
		private string _validationMessageResourceItem;
		private string _shortValidationMessageResourceItem;

		#endregion

		#region Constructors: Public

		public GroupAction(UserConnection userConnection) : this(userConnection, null, null) {
		}

		public GroupAction(UserConnection userConnection, EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn)
			: base(userConnection, entitySchema) {
			ActionType = ActionType.Group;
			_entitySchemaColumn = entitySchemaColumn;
			_actions = new DBMetaActionCollection(userConnection, this);
		}

		/// <summary>
		/// Copy constructor: the group gets copies of the source actions.
		/// </summary>
		public GroupAction(GroupAction source) : base(source) {
			_actions = new DBMetaActionCollection(source.UserConnection, this);
			foreach (DBMetaAction action in source._actions) {
				_actions.Add((DBMetaAction)action.Clone());
			}
			_entitySchemaColumn = source._entitySchemaColumn;
			_columnName = source._columnName;
			_validationMessage = source._validationMessage;
			_shortValidationMessage = source._shortValidationMessage;
			_validationMessageResourceItem = source._validationMessageResourceItem;
			_shortValidationMessageResourceItem = source._shortValidationMessageResourceItem;
			ItemUsageType = source.ItemUsageType;
			IsTemporary = source.IsTemporary;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Actions of the group.
		/// </summary>
		public DBMetaActionCollection Actions {
			get {
				return _actions;
			}
		}

		/// <summary>
		/// How the actions of the group are used.
		/// </summary>
		public GroupItemUsageType ItemUsageType {
			get;
			set;
		}

		/// <summary>
		/// Flag indicating that the group only holds actions for a while.
		/// </summary>
		public bool IsTemporary {
			get;
			set;
		}

		/// <summary>
		/// Entity schema column.
		/// </summary>
		public EntitySchemaColumn EntitySchemaColumn {
			get {
				return _entitySchemaColumn;
			}
			set {
				_entitySchemaColumn = value;
				QueryParametersChanged = true;
			}
		}

		/// <summary>
		/// Column name. When not set, the column value name of the entity schema column.
		/// </summary>
		public string ColumnName {
			get {
				if (string.IsNullOrEmpty(_columnName)) {
					CheckIsActionRequiredPropertyNull(EntitySchemaColumn, "EntitySchemaColumn");
					return EntitySchemaColumn.ColumnValueName;
				}
				return _columnName;
			}
			set {
				_columnName = value;
				QueryParametersChanged = true;
			}
		}

		/// <summary>
		/// Validation message.
		/// </summary>
		public string ValidationMessage {
			get {
				return _validationMessage ?? GetResourceMessage(_validationMessageResourceItem);
			}
			set {
				_validationMessage = value;
			}
		}

		/// <summary>
		/// Validation message in a short form.
		/// </summary>
		public string ShortValidationMessage {
			get {
				return _shortValidationMessage ?? GetResourceMessage(_shortValidationMessageResourceItem);
			}
			set {
				_shortValidationMessage = value;
			}
		}

		/// <summary>
		/// The flag indicating that action should be executed. Selecting the group selects its actions, or only
		/// the first one for the <see cref="GroupItemUsageType.Switch"/> usage.
		/// </summary>
		public override bool Selected {
			get {
				return base.Selected;
			}
			set {
				base.Selected = value;
				if (IsUpdating) {
					return;
				}
				bool isFirst = true;
				foreach (DBMetaAction action in _actions) {
					action.IsChildUpdating = true;
					try {
						action.Selected = value && (isFirst || ItemUsageType != GroupItemUsageType.Switch);
					} finally {
						action.IsChildUpdating = false;
					}
					isFirst = false;
				}
			}
		}

		#endregion

		#region Methods: Private

		private string GetResourceMessage(string resourceItemName) {
			if (string.IsNullOrEmpty(resourceItemName)) {
				return null;
			}
			var message = new LocalizableString(ResourceManagerName, resourceItemName);
			return StringUtilities.FormatByObjProperties(message, this);
		}

		#endregion

		#region Methods: Protected

		protected override string GetCaptionResourceItemText() {
			return "GroupAction." + DBMetaScript.GetGroupActionTypeText(this) + "Caption";
		}

		protected override string GetShortCaptionResourceItemText() {
			return "GroupAction." + DBMetaScript.GetGroupActionTypeText(this) + "ShortCaption";
		}

		protected override ActionTypeOrder GetActionTypeOrder() {
			return ActionTypeOrder.ModifyColumnData;
		}

		/// <summary>
		/// Runs the selected actions of the group in their order.
		/// </summary>
		protected void ExecuteActions(ActionsConfig actionsConfig) {
			foreach (DBMetaAction action in _actions) {
				if (!action.Selected) {
					continue;
				}
				action.Execute(actionsConfig);
				if (ItemUsageType == GroupItemUsageType.Switch) {
					break;
				}
			}
			Executed = true;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Sets the resource items of the validation messages.
		/// </summary>
		public void SetValidationMessage(string prefix, string resourceItemName, string shortResourceItemName) {
			_validationMessageResourceItem = prefix + resourceItemName;
			_shortValidationMessageResourceItem = prefix + shortResourceItemName;
			_validationMessage = _shortValidationMessage = null;
		}

		/// <summary>
		/// Executes the selected actions of the group; with the <see cref="GroupItemUsageType.Switch"/> usage only
		/// the first selected one.
		/// </summary>
		public override void Execute(ActionsConfig actionsConfig = ActionsConfig.Default) {
			if (!Selected || Executed) {
				return;
			}
			ExecuteActions(actionsConfig);
		}

		public override object Clone() {
			return new GroupAction(this);
		}

		#endregion

	}

	#endregion

}
