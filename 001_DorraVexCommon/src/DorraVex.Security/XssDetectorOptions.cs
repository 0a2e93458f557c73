namespace DorraVex.Security
{

	#region Class: XssDetectorOptions

	/// <summary>
	/// Options of the detection of cross-site scripting in values.
	/// </summary>
	public class XssDetectorOptions
	{

		#region Properties: Public

		/// <summary>
		/// Whether the detection is on.
		/// </summary>
		public bool Enabled { get; set; } = true;

		#endregion

	}

	#endregion

}
