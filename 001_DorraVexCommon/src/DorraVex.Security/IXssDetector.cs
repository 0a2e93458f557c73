namespace DorraVex.Security
{

	#region Interface: IXssDetector

	/// <summary>
	/// Detector of cross-site scripting in text values.
	/// </summary>
	public interface IXssDetector
	{

		#region Methods: Public

		/// <summary>
		/// Looks for script in the value.
		/// </summary>
		XssDetectionResult Detect(string value);

		#endregion

	}

	#endregion

}
