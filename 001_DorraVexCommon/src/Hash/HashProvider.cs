namespace DorraVex.Common.Hash
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Security.Cryptography;
	using System.Text;
	using DorraVex.IO;

	/// <summary>
	/// Computes MD5 checksums of data, files and folders of the file system.
	/// </summary>
	public class HashProvider : IHashProvider
	{

		#region Fields: Private

		private readonly IDirectory _directory;

		#endregion

		#region Constructors: Public

		public HashProvider(IDirectory directory) {
			ValidateUtilities.CheckArgumentNull(directory, "directory");
			_directory = directory;
		}

		#endregion

		#region Methods: Private

		private static string GetHashString(byte[] hash) {
			return Convert.ToHexString(hash).ToLowerInvariant();
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public string GetMD5HashByByteArray(byte[] data) {
			return GetHashString(MD5.HashData(data ?? new byte[0]));
		}

		/// <inheritdoc />
		public string GetMD5HashByFile(string filePath) {
			using (FileStream stream = File.OpenRead(filePath)) {
				return GetHashString(MD5.HashData(stream));
			}
		}

		/// <inheritdoc />
		public string GetMD5HashByFolder(string folderPath, bool recursive) {
			if (!_directory.Exists(folderPath)) {
				return string.Empty;
			}
			SearchOption searchOption = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			// Files are taken in the order of their relative paths, so the checksum does not depend on
			// the order in which the file system lists them.
			var builder = new StringBuilder();
			foreach (string filePath in _directory.EnumerateFiles(folderPath, "*", searchOption)
					.OrderBy(path => path, StringComparer.Ordinal)) {
				builder.Append(Path.GetRelativePath(folderPath, filePath).Replace('\\', '/'));
				builder.Append(':');
				builder.Append(GetMD5HashByFile(filePath));
				builder.Append(';');
			}
			return GetMD5HashByByteArray(Encoding.UTF8.GetBytes(builder.ToString()));
		}

		#endregion

	}
}
