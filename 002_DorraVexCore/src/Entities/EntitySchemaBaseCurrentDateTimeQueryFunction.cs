namespace DorraVex.Core.Entities
{
	/// <summary>
	/// Base system value query function for query functions that alter system value result datetime.
	/// </summary>
	public abstract class EntitySchemaBaseCurrentDateTimeQueryFunction : EntitySchemaBaseCurrentDateQueryFunction
	{

		#region Constructors: Protected

		/// <summary>
		/// Passes 0 to the base and then sets Offset itself, which ends in the same value. No
		/// expression is given, so the parameter type always comes from the system value.
		/// </summary>
		protected EntitySchemaBaseCurrentDateTimeQueryFunction(EntitySchemaQuery parentQuery, int offset = 0) : base(parentQuery, 0) {
			Offset = offset;
		}

		protected EntitySchemaBaseCurrentDateTimeQueryFunction(EntitySchemaBaseCurrentDateTimeQueryFunction source) : base(source) {
			Offset = source.Offset;
		}

		#endregion

		#region Properties: Public

		public override string SystemValueName {
			get { return "CurrentDateTime"; }
		}

		#endregion

	}
}
