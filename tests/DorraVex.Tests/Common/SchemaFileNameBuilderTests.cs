/*
 * Checks that the package name is placed before the extension, whether the file name is given
 * whole or as name and extension apart. It also checks that an empty extension is rejected with
 * that argument named.
 */
namespace DorraVex.Tests.Common
{
	using DorraVex.Common;
	using DorraVex.Common.IO;
	using Xunit;

	public class SchemaFileNameBuilderTests
	{

		[Fact]
		public void GetSchemaFileName_InsertsPackageNameBeforeExtension() {
			Assert.Equal("Settings.Core.json", SchemaFileNameBuilder.GetSchemaFileName("Core", "Settings.json"));
			Assert.Equal("Settings.Core.json", SchemaFileNameBuilder.GetSchemaFileName("Core", "Settings", ".json"));
		}

		[Fact]
		public void GetSchemaFileName_RejectsEmptyArgument() {
			var exception = Assert.Throws<ArgumentNullOrEmptyException>(
				() => SchemaFileNameBuilder.GetSchemaFileName("Core", "Settings", ""));
			Assert.Contains("extension", exception.Message);
		}

	}
}
