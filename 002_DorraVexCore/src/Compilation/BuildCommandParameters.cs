namespace DorraVex.Core.Compilation
{
	using System;
	using System.Collections.Generic;

	#region Class: BuildCommandParameters

	/// <summary>
	/// Parameters of a project build command.
	/// </summary>
	public class BuildCommandParameters
	{

		#region Properties: Public

		/// <summary>
		/// Whether debug symbols are produced.
		/// </summary>
		public bool IncludeDebugInformation { get; set; }

		/// <summary>
		/// Compiler warning level.
		/// </summary>
		public int WarningLevel { get; set; }

		/// <summary>
		/// Target framework to build, if not the project's own.
		/// </summary>
		public string TargetFrameworkMoniker { get; set; }

		/// <summary>
		/// Version given to the built assembly, if any.
		/// </summary>
		public Version Version { get; set; }

		/// <summary>
		/// Whether everything is rebuilt, without incremental build.
		/// </summary>
		public bool Force { get; set; }

		/// <summary>
		/// Build properties passed to the command by name.
		/// </summary>
		public IDictionary<string, string> CustomProperties { get; } = new Dictionary<string, string>();

		#endregion

	}

	#endregion

}
