namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using DorraVex.Core.DB;
	using DorraVex.File.Abstractions;

	#region Class: ProcessFileStorage

	/// <summary>
	/// Keeps the temporary files of the process instances in a folder of each process under the temporary folder.
	/// </summary>
	internal class ProcessFileStorage : IProcessFileStorage
	{

		#region Class: ProcessTempFile

		/// <summary>
		/// Temporary file of a process.
		/// </summary>
		internal class ProcessTempFile : IFile
		{
			/// <summary>
			/// File identifier.
			/// </summary>
			public Guid Id { get; set; }

			/// <summary>
			/// Full path of the file.
			/// </summary>
			public string Path { get; set; }
		}

		#endregion

		#region Methods: Private

		private static string GetProcessFolder(Guid processId) =>
			Path.Combine(Path.GetTempPath(), "DorraVex", "ProcessFiles", processId.ToString());

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public IFile CreateTempFile(Guid processId, UserConnection userConnection) {
			string folder = GetProcessFolder(processId);
			Directory.CreateDirectory(folder);
			var file = new ProcessTempFile { Id = Guid.NewGuid() };
			file.Path = Path.Combine(folder, file.Id.ToString());
			System.IO.File.WriteAllBytes(file.Path, Array.Empty<byte>());
			return file;
		}

		/// <inheritdoc />
		public IFile GetTempFile(Guid processId, Guid fileId, UserConnection userConnection) {
			string path = Path.Combine(GetProcessFolder(processId), fileId.ToString());
			return System.IO.File.Exists(path) ? new ProcessTempFile { Id = fileId, Path = path } : null;
		}

		/// <inheritdoc />
		public void RemoveTempFiles(Guid processId, DBExecutor dbExecutor) {
			string folder = GetProcessFolder(processId);
			if (Directory.Exists(folder)) {
				Directory.Delete(folder, true);
			}
		}

		/// <inheritdoc />
		public void RemoveTempFiles(IEnumerable<Guid> processIds) {
			foreach (Guid processId in processIds) {
				RemoveTempFiles(processId, null);
			}
		}

		#endregion

	}

	#endregion

}
