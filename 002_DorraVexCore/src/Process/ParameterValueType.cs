namespace DorraVex.Core.Process
{
	/// <summary>
	/// Type of the stored parameter value.
	/// </summary>
	internal enum ParameterValueType
	{
		/// <summary>
		/// Values are stored with the parameter, so existing numbers must never be renumbered.
		/// </summary>
		None = 0,
		String = 1,
		Integer = 2,
		Guid = 3,
		Enum = 4,
		Boolean = 5,
		Decimal = 6,
		DateTime = 7,
		Double = 8,
		LocalizableString = 9,
		CollectionMetadata = 10,
		SerializableObject = 11,
		ByteArray = 12
	}
}
