namespace DorraVex.Core.DB
{
	using DorraVex.Common;
	using DorraVex.Core.Entities;

	#region Class: IndexAction

	/// <summary>
	/// Action on a table index.
	/// </summary>
	public class IndexAction : BaseColumnDBMetaPropertyAction
	{

		#region Fields: Private

		private EntitySchemaIndex _entitySchemaIndex;
		private string _indexName;
		private string _oldIndexName;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// An index of one column is bound to that column, so a column index finds its column name.
		/// </summary>
		public IndexAction(UserConnection userConnection, EntitySchema entitySchema,
				EntitySchemaIndex entitySchemaIndex)
			: base(userConnection, entitySchema, null) {
			ActionType = ActionType.Index;
			_entitySchemaIndex = entitySchemaIndex;
			if (entitySchemaIndex != null && entitySchemaIndex.Columns.Count == 1) {
				EntitySchemaColumn = entitySchemaIndex.Columns[0].Column;
			}
		}

		public IndexAction(IndexAction source) : base(source) {
			_entitySchemaIndex = source._entitySchemaIndex;
			_indexName = source._indexName;
			_oldIndexName = source._oldIndexName;
			IsColumnIndex = source.IsColumnIndex;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Entity schema index.
		/// </summary>
		public EntitySchemaIndex EntitySchemaIndex {
			get {
				return _entitySchemaIndex;
			}
			set {
				_entitySchemaIndex = value;
				QueryParametersChanged = true;
			}
		}

		/// <summary>
		/// Index name. When not set, the name of the entity schema index; an automatically named index without
		/// a name, such as the own index of a column, gets the database object name made from the table name
		/// and the index unique identifier.
		/// </summary>
		[DBMetaTypeProperty(DBMetaInfoItemType.Index)]
		public string IndexName {
			get {
				if (!string.IsNullOrEmpty(_indexName) || _entitySchemaIndex == null) {
					return _indexName;
				}
				string indexName = _entitySchemaIndex.Name;
				if (string.IsNullOrEmpty(indexName) && _entitySchemaIndex.IsAutoName && EntitySchema != null) {
					return DBUtilities.GetUniqueDBObjectName("I" + EntitySchema.Name, _entitySchemaIndex.UId);
				}
				return indexName;
			}
			set {
				_indexName = value;
				QueryParametersChanged = true;
			}
		}

		/// <summary>
		/// Index name before the action apply.
		/// </summary>
		public string OldIndexName {
			get {
				return _oldIndexName;
			}
			set {
				_oldIndexName = value;
				QueryParametersChanged = true;
			}
		}

		/// <summary>
		/// Flag indicating that the index is the own index of a column.
		/// </summary>
		public bool IsColumnIndex {
			get;
			set;
		}

		public override DBMetaInfoItemDestinationType DestinationType {
			get {
				return IsColumnIndex ? DBMetaInfoItemDestinationType.Column : DBMetaInfoItemDestinationType.Table;
			}
		}

		#endregion

		#region Methods: Protected

		protected override ActionTypeOrder GetActionTypeOrder() {
			return GetActionTypeOrder(ActionModifyType, ActionTypeOrder.CreateIndex, ActionTypeOrder.CreateIndex,
				ActionTypeOrder.RenameIndex, ActionTypeOrder.DeleteIndex);
		}

		#endregion

		#region Methods: Public

		public override bool Compare(DBMetaAction instance) {
			var action = instance as IndexAction;
			return action != null && base.Compare(instance) &&
				ReferenceEquals(_entitySchemaIndex, action._entitySchemaIndex) &&
				string.Equals(_indexName, action._indexName) && string.Equals(_oldIndexName, action._oldIndexName);
		}

		public override object Clone() {
			return new IndexAction(this);
		}

		#endregion

	}

	#endregion

}
