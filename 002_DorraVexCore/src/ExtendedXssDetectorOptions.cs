/*
 * Adds to the XSS detector options an ExcludedSchemas string list, starting empty.
 */
namespace DorraVex.Core
{
	using System.Collections.Generic;
	using DorraVex.Security;

	internal class ExtendedXssDetectorOptions : XssDetectorOptions
	{
		public List<string> ExcludedSchemas { get; set; } = new List<string>();
	}
}
