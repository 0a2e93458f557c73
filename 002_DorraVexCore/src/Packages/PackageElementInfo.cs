namespace DorraVex.Core.Packages
{
	#region Using Directives

	using System;

	#endregion

	#region Class: PackageElementInfo

	/// <summary>
	/// Package element information container.
	/// </summary>
	public class PackageElementInfo
	{

		#region Constructors: Public

		public PackageElementInfo() {
		}

		/// <summary>
		/// Type, UIds and lock state are left at their defaults and must be set separately.
		/// </summary>
		public PackageElementInfo(string elementName, string packageName) {
			ElementName = elementName;
			PackageName = packageName;
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Unique identifier of element.
		/// </summary>
		internal Guid ElementUId { get; set; }

		#endregion

		#region Properties: Public

		///<summary>
		/// Identifier of element.
		///</summary>
		public Guid ElementId { get; set; }

		/// <summary>
		/// Name of element.
		/// </summary>
		public string ElementName { get; set; }

		/// <summary>
		/// If is true, element is changed (<see cref="Schema.IsChanged"/> or
		/// <see cref="SchemaManagerData.IsDataChanged"/>) and requires to write into
		/// database.
		/// </summary>
		public bool IsElementChanged { get; set; }

		/// <summary>
		/// Name of package, that contains element.
		/// </summary>
		public string PackageName { get; set; }

		/// <summary>
		/// Defines whether the package is locked for changes.
		/// </summary>
		public bool IsPackageLocked { get; set; }

		/// <summary>
		/// UId of package, that contains element.
		/// </summary>
		public Guid PackageUId { get; set; }

		/// <summary>
		/// Type of package element.
		/// </summary>
		public PackageStorageObjectType Type { get; set; }

		#endregion

	}

	#endregion
}
