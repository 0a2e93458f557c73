namespace DorraVex.Core.Packages
{
	using System;

	#region Class: InstallStartEventArgs

	/// <summary>
	/// Arguments of the event that an installation operation starts.
	/// </summary>
	public class InstallStartEventArgs : EventArgs
	{

		#region Constructors: Public

		/// <summary>
		/// Creates arguments for the operation <paramref name="operationType"/>.
		/// </summary>
		public InstallStartEventArgs(PackageInstallOperationType operationType) {
			OperationType = operationType;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Installation operation.
		/// </summary>
		public PackageInstallOperationType OperationType { get; }

		#endregion

	}

	#endregion

}
