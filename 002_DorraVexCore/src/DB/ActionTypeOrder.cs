namespace DorraVex.Core.DB
{
	#region Enum: ActionTypeOrder

	/// <summary>
	/// Place of the action in the execution order of the action collection: a smaller value runs earlier.
	/// Values leave room so that a dependent action may take the value next to its source action.
	/// </summary>
	public enum ActionTypeOrder
	{
		/// <summary>
		/// Order is not set.
		/// </summary>
		None = 0,

		/// <summary>
		/// Drops a trigger.
		/// </summary>
		DeleteTrigger = 10,

		/// <summary>
		/// Drops a foreign key.
		/// </summary>
		DeleteForeignKey = 20,

		/// <summary>
		/// Drops an index.
		/// </summary>
		DeleteIndex = 30,

		/// <summary>
		/// Drops a primary key.
		/// </summary>
		DeletePrimaryKey = 40,

		/// <summary>
		/// Drops a default value constraint.
		/// </summary>
		DeleteDefValue = 50,

		/// <summary>
		/// Drops a table.
		/// </summary>
		DeleteSchema = 60,

		/// <summary>
		/// Renames a table.
		/// </summary>
		RenameSchema = 70,

		/// <summary>
		/// Renames a column.
		/// </summary>
		RenameColumn = 80,

		/// <summary>
		/// Renames an index.
		/// </summary>
		RenameIndex = 90,

		/// <summary>
		/// Renames a constraint.
		/// </summary>
		RenameConstraint = 100,

		/// <summary>
		/// Creates a table.
		/// </summary>
		CreateSchema = 110,

		/// <summary>
		/// Adds a column.
		/// </summary>
		CreateColumn = 120,

		/// <summary>
		/// Converts the data of a changed column.
		/// </summary>
		ModifyColumnData = 130,

		/// <summary>
		/// Checks a column for empty values.
		/// </summary>
		NotNullColumnValidate = 140,

		/// <summary>
		/// Checks a lookup column for values without a referenced record.
		/// </summary>
		DanglingReferenceValidate = 150,

		/// <summary>
		/// Checks columns for duplicate values.
		/// </summary>
		UniqueDataValidate = 160,

		/// <summary>
		/// Checks that the column data can take the new type.
		/// </summary>
		ModifyColumnTypeValidate = 170,

		/// <summary>
		/// Changes a column.
		/// </summary>
		EditColumn = 180,

		/// <summary>
		/// Drops a column.
		/// </summary>
		DeleteColumn = 190,

		/// <summary>
		/// Creates a default value constraint.
		/// </summary>
		CreateDefValue = 200,

		/// <summary>
		/// Creates a primary key.
		/// </summary>
		CreatePrimaryKey = 210,

		/// <summary>
		/// Creates an index.
		/// </summary>
		CreateIndex = 220,

		/// <summary>
		/// Creates a foreign key.
		/// </summary>
		CreateForeignKey = 230,

		/// <summary>
		/// Creates a trigger.
		/// </summary>
		CreateTrigger = 240
	}

	#endregion

}
