/*
 * Supplies the CurrentUser system value as a query parameter through the base class. The base
 * class resolves the value by the name below, fills the parameter each time SQL is built, and
 * reports the system value's type as the function's result type.
 */
namespace DorraVex.Core.Entities
{
	using DorraVex.Common;

	/// <summary>
	/// Represents query to EntitySchema function, wgich get current user system value.
	/// </summary>
	[DCT]
	public class EntitySchemaCurrentUserQueryFunction : EntitySchemaSystemValueQueryFunction
	{

		#region Constructors: Public

		public EntitySchemaCurrentUserQueryFunction(EntitySchemaQuery parentQuery):
			base(parentQuery) {
		}

		public EntitySchemaCurrentUserQueryFunction(EntitySchemaCurrentUserQueryFunction source): base(source) {
		}

		#endregion

		#region Properties: Public

		public override string SystemValueName
		{
			get { return "CurrentUser"; }
		}

		#endregion

		#region Methods: Public

		public override string GetCaption() {
			return new LocalizableString("DorraVex.Core", "EntitySchemaCurrentUserQueryFunction.Caption").Value;
		}

		public override object Clone() {
			return new EntitySchemaCurrentUserQueryFunction(this);
		}

		#endregion

	}
}
