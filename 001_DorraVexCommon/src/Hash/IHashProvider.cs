namespace DorraVex.Common.Hash
{

	/// <summary>
	/// Computes MD5 checksums of data, files and folders as lower-case hexadecimal strings.
	/// </summary>
	public interface IHashProvider
	{

		#region Methods: Public

		/// <summary>
		/// Returns the checksum of the bytes.
		/// </summary>
		string GetMD5HashByByteArray(byte[] data);

		/// <summary>
		/// Returns the checksum of the file's content.
		/// </summary>
		string GetMD5HashByFile(string filePath);

		/// <summary>
		/// Returns the checksum of the names and contents of the folder's files, of the files of its
		/// subfolders too when <paramref name="recursive"/> is set. Empty when the folder does not exist.
		/// </summary>
		string GetMD5HashByFolder(string folderPath, bool recursive);

		#endregion

	}
}
