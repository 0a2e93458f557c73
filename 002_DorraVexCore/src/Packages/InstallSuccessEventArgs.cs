namespace DorraVex.Core.Packages
{
	using System;

	#region Class: InstallSuccessEventArgs

	/// <summary>
	/// Arguments of the event that an item is installed.
	/// </summary>
	public class InstallSuccessEventArgs : EventArgs
	{

		#region Constructors: Public

		/// <summary>
		/// Creates arguments for the installed item.
		/// </summary>
		public InstallSuccessEventArgs(Guid uid, string name, PackageInstallOperationType operationType,
				string packageName) {
			UId = uid;
			Name = name;
			OperationType = operationType;
			PackageName = packageName;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Unique identifier of the item.
		/// </summary>
		public Guid UId { get; }

		/// <summary>
		/// Name of the item.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Name of the package of the item.
		/// </summary>
		public string PackageName { get; }

		/// <summary>
		/// Installation operation.
		/// </summary>
		public PackageInstallOperationType OperationType { get; }

		#endregion

	}

	#endregion

}
