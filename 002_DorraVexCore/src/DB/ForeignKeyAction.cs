/*
 * Describes one foreign key change for a column, named with the FK prefix, and resolves which
 * entity schema the key points to.
 */
namespace DorraVex.Core.DB
{
	using DorraVex.Core.Entities;

	#region Class: ForeignKeyAction

	/// <summary>
	/// Action on a table foreign key.
	/// </summary>
	public class ForeignKeyAction : ConstraintAction
	{

		#region Fields: Private

		private EntitySchema _referenceSchema;

		#endregion

		#region Constructors: Public

		public ForeignKeyAction(UserConnection userConnection, EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn)
			: base(userConnection, entitySchema, entitySchemaColumn) {
			ActionType = ActionType.ForeignKey;
		}

		public ForeignKeyAction(ForeignKeyAction source) : base(source) {
			// Copies the field, not the resolved property, so an unset reference stays unset and
			// the copy keeps falling back to its own column's reference schema.
			_referenceSchema = source._referenceSchema;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Referenced entity schema. When not set, the reference schema of the column.
		/// </summary>
		public EntitySchema ReferenceSchema {
			get {
				// With no explicit schema, the column's ReferenceSchema is used. Setting the
				// property to null brings this fallback back, and with no column either the result
				// is null.
				if (_referenceSchema == null && EntitySchemaColumn != null) {
					return EntitySchemaColumn.ReferenceSchema;
				}
				return _referenceSchema;
			}
			set {
				_referenceSchema = value;
				QueryParametersChanged = true;
			}
		}

		#endregion

		#region Methods: Protected

		protected override string GetConstraintNamePrefix() {
			return "FK";
		}

		protected override ActionTypeOrder GetActionTypeOrder() {
			return GetActionTypeOrder(ActionModifyType, ActionTypeOrder.CreateForeignKey, ActionTypeOrder.CreateForeignKey,
				ActionTypeOrder.RenameConstraint, ActionTypeOrder.DeleteForeignKey);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new ForeignKeyAction(this);
		}

		#endregion

	}

	#endregion

}
