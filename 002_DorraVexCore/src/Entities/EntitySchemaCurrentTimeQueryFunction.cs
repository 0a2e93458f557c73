/*
 * Supplies the CurrentTime system value as a query parameter. The base class resolves the value by
 * the name below, fills the parameter expression each time SQL is built, and reports the system
 * value's own type as the result type.
 */
namespace DorraVex.Core.Entities
{
	using DorraVex.Common;

	/// <summary>
	/// Represents query to EntitySchema function, wgich get current system datetime value.
	/// </summary>
	[DCT]
	public class EntitySchemaCurrentTimeQueryFunction : EntitySchemaSystemValueQueryFunction
	{

		#region Constructors: Public

		public EntitySchemaCurrentTimeQueryFunction(EntitySchemaQuery parentQuery):
			base(parentQuery) {
		}

		public EntitySchemaCurrentTimeQueryFunction(EntitySchemaCurrentTimeQueryFunction source): base(source) {
		}

		#endregion

		#region Properties: Public

		public override string SystemValueName {
			get { return "CurrentTime"; }
		}

		#endregion

		#region Methods: Public

		public override string GetCaption() {
			return new LocalizableString("DorraVex.Core", "EntitySchemaCurrentTimeQueryFunction.Caption").Value;
		}

		public override object Clone() {
			return new EntitySchemaCurrentTimeQueryFunction(this);
		}

		#endregion

	}
}
