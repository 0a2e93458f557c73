namespace DorraVex.Core.Configuration
{
	using System;

	#region Enum: SchemaRecordRightLevels

	/// <summary>
	/// Rights on a record of an entity schema.
	/// </summary>
	[Flags]
	public enum SchemaRecordRightLevels
	{
		/// <summary>
		/// No rights.
		/// </summary>
		None = 0,

		/// <summary>
		/// Can read the record.
		/// </summary>
		CanRead = 1,

		/// <summary>
		/// Can edit the record.
		/// </summary>
		CanEdit = 2,

		/// <summary>
		/// Can delete the record.
		/// </summary>
		CanDelete = 4,

		/// <summary>
		/// Can grant the read right on the record.
		/// </summary>
		CanChangeReadRight = 8,

		/// <summary>
		/// Can grant the edit right on the record.
		/// </summary>
		CanChangeEditRight = 16,

		/// <summary>
		/// Can grant the delete right on the record.
		/// </summary>
		CanChangeDeleteRight = 32,

		/// <summary>
		/// All rights.
		/// </summary>
		All = CanRead | CanEdit | CanDelete | CanChangeReadRight | CanChangeEditRight | CanChangeDeleteRight
	}

	#endregion

}
