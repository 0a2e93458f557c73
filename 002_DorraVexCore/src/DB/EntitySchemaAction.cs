/*
 * Describes a change to a whole table for an entity schema, keeping the columns the change adds
 * and reporting its place in the action order by modify kind. Clone goes through the copy
 * constructor.
 */
namespace DorraVex.Core.DB
{
	using System.Collections.ObjectModel;
	using DorraVex.Core.Entities;

	#region Class: EntitySchemaAction

	/// <summary>
	/// Action on the table of an entity schema.
	/// </summary>
	public class EntitySchemaAction : DBMetaPropertyAction
	{

		#region Fields: Private

		private readonly Collection<EntitySchemaColumn> _newColumns = new Collection<EntitySchemaColumn>();

		#endregion

		#region Constructors: Public

		public EntitySchemaAction(UserConnection userConnection, EntitySchema entitySchema)
			: base(userConnection, entitySchema) {
			ActionType = ActionType.Schema;
		}

		public EntitySchemaAction(EntitySchemaAction source) : base(source) {
			// The copy gets its own collection holding the same column objects, so adding to or
			// removing from one list leaves the other alone, while edits to a column show in both.
			foreach (EntitySchemaColumn column in source._newColumns) {
				_newColumns.Add(column);
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Columns that the table edit adds.
		/// </summary>
		public Collection<EntitySchemaColumn> NewColumns {
			get {
				return _newColumns;
			}
		}

		#endregion

		#region Methods: Protected

		protected override ActionTypeOrder GetActionTypeOrder() {
			return GetActionTypeOrder(ActionModifyType, ActionTypeOrder.CreateSchema, ActionTypeOrder.CreateColumn,
				ActionTypeOrder.RenameSchema, ActionTypeOrder.DeleteSchema);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new EntitySchemaAction(this);
		}

		#endregion

	}

	#endregion

}
