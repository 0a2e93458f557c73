namespace DorraVex.Core.DB
{
	using DorraVex.Core.Entities;

	#region Class: DBMetaPropertyAction

	/// <summary>
	/// The base class for actions on a database object whose meta properties are stored with the object.
	/// </summary>
	public abstract class DBMetaPropertyAction : DBMetaAction
	{

		#region Constructors: Protected

		protected DBMetaPropertyAction() {
		}

		protected DBMetaPropertyAction(UserConnection userConnection, EntitySchema entitySchema)
			: base(userConnection, entitySchema) {
		}

		protected DBMetaPropertyAction(DBMetaPropertyAction source) : base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Action type.
		/// </summary>
		[DBMetaTypeProperty(DBMetaInfoItemType.Schema | DBMetaInfoItemType.Column | DBMetaInfoItemType.Index |
			DBMetaInfoItemType.PrimaryKey | DBMetaInfoItemType.ForeignKey | DBMetaInfoItemType.DefValue)]
		public override ActionType ActionType {
			get {
				return base.ActionType;
			}
			set {
				base.ActionType = value;
			}
		}

		/// <summary>
		/// Database object that holds the meta description of the action object.
		/// </summary>
		public virtual DBMetaInfoItemDestinationType DestinationType {
			get {
				return DBMetaInfoItemDestinationType.Table;
			}
		}

		#endregion

		#region Methods: Protected

		protected override string GetCaptionResourceItemText() {
			return "DBMetaAction." + ActionModifyType.ToString() + ActionType.ToString() + "Caption";
		}

		protected override string GetShortCaptionResourceItemText() {
			return "DBMetaAction." + ActionModifyType.ToString() + ActionType.ToString() + "ShortCaption";
		}

		/// <summary>
		/// Returns the order of the action by its modify type.
		/// </summary>
		protected static ActionTypeOrder GetActionTypeOrder(ActionModifyType actionModifyType,
				ActionTypeOrder createOrder, ActionTypeOrder editOrder, ActionTypeOrder renameOrder,
				ActionTypeOrder deleteOrder) {
			switch (actionModifyType) {
				case ActionModifyType.Edit:
					return editOrder;
				case ActionModifyType.Rename:
					return renameOrder;
				case ActionModifyType.Delete:
					return deleteOrder;
				default:
					return createOrder;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the meta properties of the action object.
		/// </summary>
		public DBMetaPropertyCollection GetMetaProperties() {
			var properties = new DBMetaPropertyCollection(this);
			properties.Fill();
			return properties;
		}

		#endregion

	}

	#endregion

}
