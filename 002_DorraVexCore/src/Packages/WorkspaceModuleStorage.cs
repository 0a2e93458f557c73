namespace DorraVex.Core.Packages
{
	using System;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.DI;
    using DorraVex.Core.Packages.FileStorage;

    /// <summary>
    /// <see cref="IFileStorage"/> implementation based on user connection.
    /// </summary>
    [Obsolete]
	public class WorkspaceModuleStorage : IFileStorage
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WorkspaceModuleStorage"/> class using the <paramref name="userConnection"/>.
		/// </summary>
		/// <param name="userConnection">User database connection.</param>
		public WorkspaceModuleStorage(UserConnection userConnection)
		{
		}

		#region Methods: Public 

		/// <summary>
		/// Starts a new <see cref="IFileStorageTransaction"/> transaction.
		/// </summary>
		/// <returns>New instance of the <see cref="IFileStorageTransaction"/> interface.</returns>
		public IFileStorageTransaction BeginTransaction()
		{
			// Every call returns a new transaction from the container; the user connection given
			// to the constructor is not kept.
			return CoreApiContainer.Resolve<IFileStorageTransaction>();
		}

		#endregion
	}
}
