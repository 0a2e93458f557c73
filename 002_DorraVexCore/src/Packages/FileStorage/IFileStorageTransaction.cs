namespace DorraVex.Core.Packages.FileStorage
{
	using System;
	using System.Collections.Generic;

	#region Interface: IFileStorageTransaction

	/// <summary>
	/// Transaction that changes a storage of the workspace assembly files.
	/// </summary>
	public interface IFileStorageTransaction : IDisposable
	{

		/// <summary>
		/// Gets the keys of all assemblies of the storage.
		/// </summary>
		IList<string> GetKeys();

		/// <summary>
		/// Adds the assembly from <paramref name="filePath"/> by <paramref name="key"/>.
		/// </summary>
		void Add(string key, string filePath);

		/// <summary>
		/// Adds the workspace assembly from <paramref name="filePath"/>.
		/// </summary>
		void Add(string filePath);

		/// <summary>
		/// Adds the workspace assembly from the current storage, or from <paramref name="defaultFilePath"/>.
		/// </summary>
		void AddFromCurrentStorage(string defaultFilePath);

		/// <summary>
		/// Gets the assembly stored by <paramref name="key"/>.
		/// </summary>
		byte[] Get(string key);

		/// <summary>
		/// Writes the assembly stored by <paramref name="key"/> to <paramref name="filePath"/>.
		/// </summary>
		void Get(string key, string filePath);

		/// <summary>
		/// Removes the assembly stored by <paramref name="key"/>.
		/// </summary>
		void Remove(string key);

		/// <summary>
		/// Clears the assembly data of the workspace.
		/// </summary>
		void ClearWorkspaceAssembly();

		/// <summary>
		/// Commits the transaction.
		/// </summary>
		void Commit();

		/// <summary>
		/// Rolls the transaction back.
		/// </summary>
		void Rollback();

	}

	#endregion

}
