namespace DorraVex.Common.IO
{
	using DorraVex.IO;
	public class IOFactory
	{
		public static IOFactory Instance { get; } = new IOFactory();
		public IFile GetFileWrapper() => new FileWrapper();
		public IDirectory GetDirectoryWrapper() => new DirectoryWrapper();
		public IFileStream GetFileStreamWrapper() => new FileStreamWrapper();
		public IDirectoryInfo GetDirectoryInfoWrapper(string path) => null;
	}
}
