namespace DorraVex.Core.Process
{
	/// <summary>
	/// Localizable parameter values JSON converter behavior.
	/// </summary>
	public enum LocalizableParameterValuesJsonConverterBehavior
	{
		/// <summary>
		/// Reads localizable values as <see cref="LocalizableString"/>.
		/// Writes <see cref="LocalizableString"/> like localizable values.
		/// </summary>
		Normal,

		/// <summary>
		/// Ignores localizable values. Reads <see cref="LocalizableString"/> values like strings. Writes <see cref="LocalizableString"/>
		/// like strings (uses <see cref="LocalizableString.ToString()"/> method).
		/// </summary>
		IgnoreLczValues,
	}
}
