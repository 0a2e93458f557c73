namespace DorraVex.Web.FileSecurity
{

	#region Interface: IFileSecurityValidator

	/// <summary>
	/// Checks uploaded files before they are stored.
	/// </summary>
	public interface IFileSecurityValidator
	{

		#region Methods: Public

		/// <summary>
		/// Checks the uploaded file; throws when the file may not be stored.
		/// </summary>
		/// <param name="fileName">File name.</param>
		/// <param name="data">File content.</param>
		void Validate(string fileName, byte[] data);

		#endregion

	}

	#endregion

}
