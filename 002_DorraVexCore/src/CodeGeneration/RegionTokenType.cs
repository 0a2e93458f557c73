namespace DorraVex.Core.CodeGeneration
{

	#region Enum: RegionTokenType

	/// <summary>
	/// Kind of a generated region; its name opens the region header, as in "#region Methods: Public".
	/// </summary>
	public enum RegionTokenType
	{
		/// <summary>
		/// Region of a class.
		/// </summary>
		Class,

		/// <summary>
		/// Region of fields.
		/// </summary>
		Fields,

		/// <summary>
		/// Region of properties.
		/// </summary>
		Properties,

		/// <summary>
		/// Region of constructors.
		/// </summary>
		Constructors,

		/// <summary>
		/// Region of methods.
		/// </summary>
		Methods,

		/// <summary>
		/// Custom region, which a region of the same type does not close.
		/// </summary>
		Custom
	}

	#endregion

}
