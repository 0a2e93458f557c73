/*
 * Supplies the CurrentUserContact system value as a query parameter through the base class. The
 * base class finds the value by the name below, sets the parameter when SQL is built and reports
 * its type. That name is the lookup's only input, so changing it points the function at a
 * different value.
 */
namespace DorraVex.Core.Entities
{
	using DorraVex.Common;

	/// <summary>
	/// Represents query to EntitySchema function, wgich get current user contact system value.
	/// </summary>
	[DCT]
	public class EntitySchemaCurrentUserContactQueryFunction : EntitySchemaSystemValueQueryFunction
	{

		#region Constructors: Public

		public EntitySchemaCurrentUserContactQueryFunction(EntitySchemaQuery parentQuery):
			base(parentQuery) {
		}

		public EntitySchemaCurrentUserContactQueryFunction(EntitySchemaCurrentUserContactQueryFunction source): base(source) {
		}

		#endregion

		#region Properties: Public

		public override string SystemValueName {
			get { return "CurrentUserContact"; }
		}

		#endregion

		#region Methods: Public

		public override string GetCaption() {
			return new LocalizableString("DorraVex.Core", "EntitySchemaCurrentUserContactQueryFunction.Caption").Value;
		}

		public override object Clone() {
			return new EntitySchemaCurrentUserContactQueryFunction(this);
		}

		#endregion

	}
}
