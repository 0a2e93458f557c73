namespace DorraVex.Common
{
	using System;
	using System.Formats.Tar;
	using System.IO;
	using System.IO.Compression;

	#region Class: CompressionUtilities

	/// <summary>
	/// Compresses data with GZip, and directories into GZip-compressed tar archives.
	/// </summary>
	public class CompressionUtilities
	{

		#region Constants: Private

		private const string ArchiveExtension = ".gz";

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the data compressed with GZip.
		/// </summary>
		public static byte[] Zip(byte[] data) {
			ValidateUtilities.CheckArgumentNull(data, "data");
			using (var resultStream = new MemoryStream()) {
				using (var zipStream = new GZipStream(resultStream, CompressionLevel.Optimal, true)) {
					zipStream.Write(data, 0, data.Length);
				}
				return resultStream.ToArray();
			}
		}

		/// <summary>
		/// Returns the data that <see cref="Zip"/> compressed.
		/// </summary>
		public byte[] UnZip(byte[] data) {
			ValidateUtilities.CheckArgumentNull(data, "data");
			using (var sourceStream = new MemoryStream(data))
			using (var zipStream = new GZipStream(sourceStream, CompressionMode.Decompress))
			using (var resultStream = new MemoryStream()) {
				zipStream.CopyTo(resultStream);
				return resultStream.ToArray();
			}
		}

		/// <summary>
		/// Packs the directory into the archive "&lt;directory&gt;.gz" beside it and returns the path of the
		/// archive. With <paramref name="deleteSource"/> the directory is deleted afterwards.
		/// </summary>
		public static string ZipDirectory(string directoryPath, bool deleteSource) {
			ValidateUtilities.CheckArgumentNullOrEmpty(directoryPath, "directoryPath");
			string fullDirectoryPath = Path.GetFullPath(directoryPath)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			string archivePath = fullDirectoryPath + ArchiveExtension;
			using (FileStream archiveStream = File.Create(archivePath))
			using (var zipStream = new GZipStream(archiveStream, CompressionLevel.Optimal)) {
				TarFile.CreateFromDirectory(fullDirectoryPath, zipStream, false);
			}
			if (deleteSource) {
				FileUtilities.DeleteDirectory(fullDirectoryPath, true);
			}
			return archivePath;
		}

		/// <summary>
		/// Unpacks the archive that <see cref="ZipDirectory"/> made into the directory beside it named after
		/// the archive, and returns the path of the directory; null when the archive cannot be unpacked. With
		/// <paramref name="deleteSource"/> the archive is deleted afterwards.
		/// </summary>
		public static string UnzipDirectory(string archivePath, bool deleteSource) {
			ValidateUtilities.CheckArgumentNullOrEmpty(archivePath, "archivePath");
			if (!File.Exists(archivePath)) {
				return null;
			}
			string fullArchivePath = Path.GetFullPath(archivePath);
			string directoryPath = Path.Combine(Path.GetDirectoryName(fullArchivePath),
				Path.GetFileNameWithoutExtension(fullArchivePath));
			try {
				Directory.CreateDirectory(directoryPath);
				using (FileStream archiveStream = File.OpenRead(fullArchivePath))
				using (var zipStream = new GZipStream(archiveStream, CompressionMode.Decompress)) {
					TarFile.ExtractToDirectory(zipStream, directoryPath, true);
				}
			} catch (InvalidDataException) {
				return null;
			} catch (IOException) {
				return null;
			}
			if (deleteSource) {
				FileUtilities.Delete(fullArchivePath);
			}
			return directoryPath;
		}

		#endregion

	}

	#endregion

}
