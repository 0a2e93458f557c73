namespace DorraVex.Common
{
	using System;
	using System.IO;
	using System.Security.Cryptography;

	#region Class: FileUtilities

	/// <summary>
	/// Methods that work with files, directories and paths.
	/// </summary>
	public static class FileUtilities
	{

		#region Methods: Public

		/// <summary>
		/// Whether the string is a path that the file system accepts.
		/// </summary>
		public static bool GetIsPathValid(string path) {
			if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0) {
				return false;
			}
			try {
				Path.GetFullPath(path);
				return true;
			} catch (ArgumentException) {
				return false;
			} catch (NotSupportedException) {
				return false;
			} catch (PathTooLongException) {
				return false;
			}
		}

		/// <summary>
		/// Returns the path made absolute against the base path; an absolute path is returned as it is.
		/// </summary>
		public static string MakeAbsolutePath(string basePath, string path) {
			if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path)) {
				return path;
			}
			return Path.GetFullPath(Path.Combine(basePath ?? string.Empty, path));
		}

		/// <summary>
		/// Clears the attributes, such as read-only, of the file, or of the directory and everything in it.
		/// </summary>
		public static void ResetAllAttributes(string path) {
			if (File.Exists(path)) {
				File.SetAttributes(path, FileAttributes.Normal);
				return;
			}
			if (!Directory.Exists(path)) {
				return;
			}
			foreach (string filePath in Directory.GetFiles(path, "*", SearchOption.AllDirectories)) {
				File.SetAttributes(filePath, FileAttributes.Normal);
			}
			foreach (string directoryPath in Directory.GetDirectories(path, "*", SearchOption.AllDirectories)) {
				var directoryInfo = new DirectoryInfo(directoryPath);
				directoryInfo.Attributes &= ~FileAttributes.ReadOnly;
			}
			var rootDirectoryInfo = new DirectoryInfo(path);
			rootDirectoryInfo.Attributes &= ~FileAttributes.ReadOnly;
		}

		/// <summary>
		/// Deletes the file, even a read-only one, when it exists.
		/// </summary>
		public static void Delete(string filePath) {
			if (!File.Exists(filePath)) {
				return;
			}
			File.SetAttributes(filePath, FileAttributes.Normal);
			File.Delete(filePath);
		}

		/// <summary>
		/// Deletes the directory, even with read-only files, when it exists.
		/// </summary>
		public static void DeleteDirectory(string directoryPath, bool recursive) {
			if (!Directory.Exists(directoryPath)) {
				return;
			}
			ResetAllAttributes(directoryPath);
			Directory.Delete(directoryPath, recursive);
		}

		/// <summary>
		/// Returns a path in the directory, named after the file, that no file or directory has.
		/// </summary>
		public static string GetUniqueFileName(string directoryName, string fileName) {
			string name = Path.GetFileNameWithoutExtension(fileName);
			string extension = Path.GetExtension(fileName);
			string path;
			do {
				path = Path.Combine(directoryName, name + "_" + Guid.NewGuid().ToString("N") + extension);
			} while (File.Exists(path) || Directory.Exists(path));
			return path;
		}

		/// <summary>
		/// Returns the MD5 hash of the bytes as lower-case hexadecimal digits.
		/// </summary>
		public static string GetMD5Hash(this byte[] bytes) {
			ValidateUtilities.CheckArgumentNull(bytes, "bytes");
			return Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant();
		}

		#endregion

	}

	#endregion

}
