namespace DorraVex.IO
{
	using System;
	using System.IO;

	/// <summary>
	/// A file's properties, as in <see cref="System.IO.FileInfo"/>.
	/// </summary>
	public interface IFileInfo
	{

		#region Properties: Public

		/// <summary>
		/// Name of the file with its extension.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Full path of the file.
		/// </summary>
		string FullName { get; }

		/// <summary>
		/// Attributes of the file.
		/// </summary>
		FileAttributes Attributes { get; }

		/// <summary>
		/// Time, in UTC, when the file was last written.
		/// </summary>
		DateTime LastWriteTimeUtc { get; }

		#endregion

	}
}
