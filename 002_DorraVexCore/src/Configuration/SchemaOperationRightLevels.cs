namespace DorraVex.Core.Configuration
{
	using System;

	#region Enum: SchemaOperationRightLevels

	/// <summary>
	/// Rights on the operations with the records of an entity schema.
	/// </summary>
	[Flags]
	public enum SchemaOperationRightLevels
	{
		/// <summary>
		/// No rights.
		/// </summary>
		None = 0,

		/// <summary>
		/// Can read records.
		/// </summary>
		CanRead = 1,

		/// <summary>
		/// Can add records.
		/// </summary>
		CanAppend = 2,

		/// <summary>
		/// Can edit records.
		/// </summary>
		CanEdit = 4,

		/// <summary>
		/// Can delete records.
		/// </summary>
		CanDelete = 8,

		/// <summary>
		/// All rights.
		/// </summary>
		All = CanRead | CanAppend | CanEdit | CanDelete
	}

	#endregion

}
