namespace DorraVex.Core.Packages
{
	using System;
	using DorraVex.Core.Configuration;

	/// <summary>
	/// Provides data for the event that is raised when new schemas were compisted.
	/// </summary>
	public class WorkspaceUtilitiesSchemaUpdatingEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WorkspaceUtilitiesSchemaUpdatingEventArgs"/> class using
		/// <paramref name="packageName"/> and <paramref name="schemaName"/>.
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <param name="schemaName">Schema name.</param>
		public WorkspaceUtilitiesSchemaUpdatingEventArgs(string packageName, string schemaName)
		{
			// Both names are stored as given; null and empty values are not checked.
			PackageName = packageName;
			SchemaName = schemaName;
		}

		/// <summary>
		/// Package name.
		/// </summary>
		public string PackageName { get; private set; }
		
		/// <summary>
		/// Schema name.
		/// </summary>
		public string SchemaName { get; private set; }
	}
}
