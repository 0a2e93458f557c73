/*
 * Reads the full name of an assembly from its raw bytes by loading it into a MetadataLoadContext,
 * which inspects metadata without running the assembly's code.
 */
#pragma warning disable 1591
using System.Reflection;
using System.Reflection.PortableExecutable;
using System.Runtime.InteropServices;

using DorraVex.Common;

namespace DorraVex.Core.Packages
{
	using System.IO;

	#region Class: AssemblyMetadataLoader

	internal class AssemblyMetadataLoader : IAssemblyMetadataLoader
	{

		#region Methods: Public

		public string GetAssemblyFullName(byte[] assemblyData) {
			// The runtime's .dll files are given to the resolver so that references such as the
			// core library can be resolved while the metadata is read.
			string[] files = Directory.GetFiles(RuntimeEnvironment.GetRuntimeDirectory(), "*.dll");
			Assembly assembly = new MetadataLoadContext(new PathAssemblyResolver(files))
					.LoadFromByteArray(assemblyData);
			return assembly.FullName;
		}

		#endregion

	}

	#endregion

}

#pragma warning restore 1591
