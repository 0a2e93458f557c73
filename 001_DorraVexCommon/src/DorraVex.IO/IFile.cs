namespace DorraVex.IO
{
	using System;

	/// <summary>
	/// Operations on files, as in <see cref="System.IO.File"/>, behind an interface that tests can
	/// replace.
	/// </summary>
	public interface IFile
	{

		#region Methods: Public

		/// <summary>
		/// Checks whether the file exists.
		/// </summary>
		bool Exists(string path);

		/// <summary>
		/// Copies the file; an existing destination file is not overwritten.
		/// </summary>
		void Copy(string sourceFileName, string destinationFileName);

		/// <summary>
		/// Copies the file, overwriting an existing destination file when <paramref name="overwrite"/> is set.
		/// </summary>
		void Copy(string sourceFileName, string destinationFileName, bool overwrite);

		/// <summary>
		/// Deletes the file.
		/// </summary>
		void Delete(string path);

		/// <summary>
		/// Moves the file to a new path.
		/// </summary>
		void Move(string sourceFileName, string destinationFileName);

		/// <summary>
		/// Reads the whole file as bytes.
		/// </summary>
		byte[] ReadAllBytes(string path);

		/// <summary>
		/// Reads the whole file as text.
		/// </summary>
		string ReadAllText(string path);

		/// <summary>
		/// Writes the text to the file, replacing its content.
		/// </summary>
		void WriteAllText(string path, string contents);

		/// <summary>
		/// Sets the time, in UTC, when the file was last written.
		/// </summary>
		void SetLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc);

		#endregion

	}
}
