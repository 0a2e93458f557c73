namespace DorraVex.Core.Packages
{
	using System;

	#region Class: InstallErrorEventArgs

	/// <summary>
	/// Arguments of the event that an item failed to install.
	/// </summary>
	public class InstallErrorEventArgs : EventArgs
	{

		#region Constructors: Public

		/// <summary>
		/// Creates arguments for the item <paramref name="descriptor"/>.
		/// </summary>
		public InstallErrorEventArgs(Descriptor descriptor, Exception exception,
				PackageInstallOperationType operationType)
				: this(descriptor.UId, descriptor.Name, descriptor.Package?.Name, exception, operationType) {
		}

		/// <summary>
		/// Creates arguments for the item with the given identifier and name.
		/// </summary>
		public InstallErrorEventArgs(Guid uid, string name, string packageName, Exception exception,
				PackageInstallOperationType operationType) {
			UId = uid;
			Name = name;
			PackageName = packageName;
			Exception = exception;
			OperationType = operationType;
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
		/// Occurred exception.
		/// </summary>
		public Exception Exception { get; }

		/// <summary>
		/// Installation operation.
		/// </summary>
		public PackageInstallOperationType OperationType { get; }

		#endregion

	}

	#endregion

}
