namespace DorraVex.Core.Packages
{
	using System;

	/// <summary>
	/// Represents arguments for an event which notifies about package schema installation error.
	/// </summary>
	public class PackageSchemaDataInstallErrorEventArgs: EventArgs
	{
		/// <summary>
		/// Both values are stored as given, with no null check; Break starts false, so installation
		/// goes on unless a handler sets it.
		/// </summary>
		public PackageSchemaDataInstallErrorEventArgs(PackageSchemaDataDescriptor packageSchemaData, Exception exception)
		{
			this.PackageSchemaData = packageSchemaData;
			this.Exception = exception;
		}

		/// <summary>
		/// Schema which can't be installed.
		/// </summary>
		public PackageSchemaDataDescriptor PackageSchemaData {get; private set;}
		/// <summary>
		/// Occurred exception.
		/// </summary>
		public Exception Exception {get; private set;}
		/// <summary>
		/// If it is true the installation of the schema will be interrupted.
		/// </summary>
		public bool Break {get; set;}
	}
}
