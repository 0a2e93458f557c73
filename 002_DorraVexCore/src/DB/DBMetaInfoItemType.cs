namespace DorraVex.Core.DB
{
	using System;

	#region Enum: DBMetaInfoItemType

	/// <summary>
	/// Kind of object that a stored meta property describes.
	/// </summary>
	[Flags]
	public enum DBMetaInfoItemType
	{
		/// <summary>
		/// No object.
		/// </summary>
		None = 0,

		/// <summary>
		/// Table.
		/// </summary>
		Schema = 1,

		/// <summary>
		/// Column.
		/// </summary>
		Column = 2,

		/// <summary>
		/// Index.
		/// </summary>
		Index = 4,

		/// <summary>
		/// Primary key.
		/// </summary>
		PrimaryKey = 8,

		/// <summary>
		/// Foreign key.
		/// </summary>
		ForeignKey = 16,

		/// <summary>
		/// Default value constraint.
		/// </summary>
		DefValue = 32
	}

	#endregion

}
