/*
 * Loads the DorraVex.UI.WebControls assembly from its resolved path on every property read, and
 * returns null when no file exists there.
 */
using System.IO;
using System.Reflection;
using DorraVex.Common;

namespace DorraVex.Core
{
	internal static class WebControlsAssemblyProvider
	{
		public static Assembly Assembly
		{
			get
			{
				string assemblyPath = AssemblyUtilities.GetCurrentAssemblyPath("DorraVex.UI.WebControls");
				if (!System.IO.File.Exists(assemblyPath))
				{
					return null;
				}
				return Assembly.LoadFrom(assemblyPath);
			}
		}
	}
}
