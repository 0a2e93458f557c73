/*
 * Supplies the CurrentUserAccount system value as a query parameter through the base class. The
 * base class finds the value by the name below, sets the parameter when SQL is built and reports
 * its type. That name is the lookup's only input, so changing it points the function at a
 * different value.
 */
namespace DorraVex.Core.Entities
{
	using DorraVex.Common;

	/// <summary>
	/// Represents query to EntitySchema function, wgich get current user account system value.
	/// </summary>
	[DCT]
	public class EntitySchemaCurrentUserAccountQueryFunction : EntitySchemaSystemValueQueryFunction
	{

		#region Constructors: Public

		public EntitySchemaCurrentUserAccountQueryFunction(EntitySchemaQuery parentQuery):
			base(parentQuery) {
		}

		public EntitySchemaCurrentUserAccountQueryFunction(EntitySchemaCurrentUserAccountQueryFunction source): base(source) {
		}

		#endregion

		#region Properties: Public

		public override string SystemValueName {
			get { return "CurrentUserAccount"; }
		}

		#endregion

		#region Methods: Public

		public override string GetCaption() {
			return new LocalizableString("DorraVex.Core", "EntitySchemaCurrentUserAccountQueryFunction.Caption").Value;
		}

		public override object Clone() {
			return new EntitySchemaCurrentUserAccountQueryFunction(this);
		}

		#endregion

	}
}
