namespace DorraVex.Core.Entities
{
	#region Enum: FilterComparisonType

	/// <summary>
	/// Comparison type of an entity schema query filter.
	/// </summary>
	public enum FilterComparisonType
	{
		/// <summary>
		/// Value lies between two values.
		/// </summary>
		Between,

		/// <summary>
		/// Value is empty.
		/// </summary>
		IsNull,

		/// <summary>
		/// Value is not empty.
		/// </summary>
		IsNotNull,

		/// <summary>
		/// Equal.
		/// </summary>
		Equal,

		/// <summary>
		/// Not equal.
		/// </summary>
		NotEqual,

		/// <summary>
		/// Less.
		/// </summary>
		Less,

		/// <summary>
		/// Less or equal.
		/// </summary>
		LessOrEqual,

		/// <summary>
		/// Greater.
		/// </summary>
		Greater,

		/// <summary>
		/// Greater or equal.
		/// </summary>
		GreaterOrEqual,

		/// <summary>
		/// Value starts with the given text.
		/// </summary>
		StartWith,

		/// <summary>
		/// Value does not start with the given text.
		/// </summary>
		NotStartWith,

		/// <summary>
		/// Value contains the given text.
		/// </summary>
		Contain,

		/// <summary>
		/// Value does not contain the given text.
		/// </summary>
		NotContain,

		/// <summary>
		/// Value ends with the given text.
		/// </summary>
		EndWith,

		/// <summary>
		/// Value does not end with the given text.
		/// </summary>
		NotEndWith,

		/// <summary>
		/// A record exists in the sub query.
		/// </summary>
		Exists,

		/// <summary>
		/// No record exists in the sub query.
		/// </summary>
		NotExists
	}

	#endregion

}
