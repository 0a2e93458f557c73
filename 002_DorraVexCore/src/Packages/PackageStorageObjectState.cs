namespace DorraVex.Core.Packages
{

	#region Enum: Public

	/// <summary>
	/// State of an object of a package storage.
	/// </summary>
	public enum PackageStorageObjectState
	{

		/// <summary>
		/// Not changed.
		/// </summary>
		Default = 0,

		/// <summary>
		/// Not changed.
		/// </summary>
		None = Default,

		/// <summary>
		/// Not changed.
		/// </summary>
		NotChanged = Default,

		/// <summary>
		/// Not changed.
		/// </summary>
		Normal = Default,

		/// <summary>
		/// Added.
		/// </summary>
		New = 1,

		/// <summary>
		/// Added.
		/// </summary>
		Added = New,

		/// <summary>
		/// Changed.
		/// </summary>
		Modified = 2,

		/// <summary>
		/// Changed.
		/// </summary>
		Changed = Modified,

		/// <summary>
		/// Deleted.
		/// </summary>
		Deleted = 3,

		/// <summary>
		/// Deleted.
		/// </summary>
		Removed = Deleted,

		/// <summary>
		/// Included into the package.
		/// </summary>
		Included = 4,

		/// <summary>
		/// In conflict with source control.
		/// </summary>
		Conflicted = 5,

		/// <summary>
		/// Merged with source control.
		/// </summary>
		Merged = 6,

		/// <summary>
		/// Changed in the working copy.
		/// </summary>
		ModifiedLocally = 7,

		/// <summary>
		/// Registered in source control.
		/// </summary>
		Registered = 8

	}

	#endregion

}
