namespace DorraVex.Common.IO
{
	using System.IO;

	/// <summary>
	/// Opens file streams, as the <see cref="FileStream"/> constructors do, behind an interface that
	/// tests can replace.
	/// </summary>
	public interface IFileStream
	{

		#region Methods: Public

		/// <summary>
		/// Opens the file in the given mode, with read and write access unless the mode is Append.
		/// </summary>
		Stream Open(string path, FileMode mode);

		/// <summary>
		/// Opens the file in the given mode with the given access.
		/// </summary>
		Stream Open(string path, FileMode mode, FileAccess access);

		/// <summary>
		/// Opens the file in the given mode with the given access and sharing.
		/// </summary>
		Stream Create(string path, FileMode mode, FileAccess access, FileShare share);

		#endregion

	}
}
