namespace DorraVex.Core.Packages.FileStorage
{

	#region Interface: IFileStorage

	/// <summary>
	/// Storage of the workspace assembly files.
	/// </summary>
	public interface IFileStorage
	{

		/// <summary>
		/// Starts a new transaction of the storage.
		/// </summary>
		/// <returns>New transaction.</returns>
		IFileStorageTransaction BeginTransaction();

	}

	#endregion

}
