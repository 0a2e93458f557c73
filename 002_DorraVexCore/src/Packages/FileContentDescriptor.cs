/*
 * Descriptor for a package's configuration-files folder. It has a fixed localized name, the folder
 * path and a list of assembly locations, which starts out empty.
 */
using System;
using System.Collections.Generic;
using DorraVex.Common;

namespace DorraVex.Core.Packages
{
	[Serializable]
	internal class FileContentDescriptor : Descriptor
	{
		private readonly string _name = new LocalizableString("DorraVex.Core", "FileContentDescriptor.Name");

		public override string Name => _name;

		public override PackageStorageObjectType Type => PackageStorageObjectType.PackageConfigurationFiles;

		public string Path { get; set; }

		public IList<string> AssemblyLocations { get; set; } = new List<string>();
	}
}
