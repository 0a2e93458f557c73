namespace DorraVex.Core.Packages
{
	using System;

	#region Class: InstallFinishEventArgs

	/// <summary>
	/// Arguments of the event that an installation operation finishes.
	/// </summary>
	public class InstallFinishEventArgs : EventArgs
	{

		#region Constructors: Public

		/// <summary>
		/// Creates arguments for the operation <paramref name="operationType"/>.
		/// </summary>
		public InstallFinishEventArgs(PackageInstallOperationType operationType) {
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
