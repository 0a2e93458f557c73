namespace DorraVex.Security
{
	using System.Collections.Generic;
	using System.Linq;

	#region Class: XssDetectionResult

	/// <summary>
	/// Result of the detection of cross-site scripting in a value.
	/// </summary>
	public class XssDetectionResult
	{

		#region Constructors: Public

		/// <summary>
		/// Creates the result with the fragments of the value found to be script; none means clean.
		/// </summary>
		public XssDetectionResult(IEnumerable<string> detectedFragments) {
			DetectedFragments = (detectedFragments ?? Enumerable.Empty<string>()).ToList();
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Fragments of the value found to be script.
		/// </summary>
		public IReadOnlyList<string> DetectedFragments { get; }

		/// <summary>
		/// Whether no script was found.
		/// </summary>
		public bool IsClean => DetectedFragments.Count == 0;

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns a result with no script found.
		/// </summary>
		public static XssDetectionResult Cleanly() {
			return new XssDetectionResult(null);
		}

		#endregion

	}

	#endregion

}
