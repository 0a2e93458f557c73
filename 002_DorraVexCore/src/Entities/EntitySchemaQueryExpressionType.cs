namespace DorraVex.Core.Entities
{
	#region Enum: EntitySchemaQueryExpressionType

	/// <summary>
	/// Type of an entity schema query expression.
	/// </summary>
	public enum EntitySchemaQueryExpressionType
	{
		/// <summary>
		/// Entity schema column.
		/// </summary>
		SchemaColumn,

		/// <summary>
		/// Entity schema column; the other name of SchemaColumn.
		/// </summary>
		Column = SchemaColumn,

		/// <summary>
		/// Function.
		/// </summary>
		Function,

		/// <summary>
		/// Parameter.
		/// </summary>
		Parameter,

		/// <summary>
		/// Sub query.
		/// </summary>
		SubQuery,

		/// <summary>
		/// Arithmetic operation.
		/// </summary>
		ArithmeticOperation
	}

	#endregion

}
