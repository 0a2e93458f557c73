/*
 * Supplies the CurrentDateTime system value as a query parameter and leaves the work to the base
 * class, which looks up the value, fills the parameter when SQL is built and reports its type.
 * Unlike the start-of-period functions, it takes no offset and keeps the time part.
 */
namespace DorraVex.Core.Entities
{
	using DorraVex.Common;

	/// <summary>
	/// Represents query to EntitySchema function, wgich get current system datetime value.
	/// </summary>
	[DCT]
	public class EntitySchemaCurrentDateTimeQueryFunction : EntitySchemaSystemValueQueryFunction
	{

		#region Constructors: Public

		public EntitySchemaCurrentDateTimeQueryFunction(EntitySchemaQuery parentQuery):
			base(parentQuery) {
		}

		public EntitySchemaCurrentDateTimeQueryFunction(EntitySchemaCurrentDateTimeQueryFunction source): base(source) {
		}

		#endregion

		#region Properties: Public

		public override string SystemValueName {
			get { return "CurrentDateTime"; }
		}

		#endregion

		#region Methods: Public

		public override string GetCaption() {
			return new LocalizableString("DorraVex.Core", "EntitySchemaCurrentDateTimeQueryFunction.Caption").Value;
		}

		public override object Clone() {
			return new EntitySchemaCurrentDateTimeQueryFunction(this);
		}

		#endregion

	}
}
