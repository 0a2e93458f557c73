namespace DorraVex.Common
{

	#region Class: LogicalOperationUtilities

	/// <summary>
	/// Methods that work with logical operations.
	/// </summary>
	public static class LogicalOperationUtilities
	{

		#region Methods: Public

		/// <summary>
		/// Returns the logical operation that the strict logical operation stands for.
		/// </summary>
		public static LogicalOperation ToNormal(this LogicalOperationStrict logicalOperation) {
			return logicalOperation == LogicalOperationStrict.Or ? LogicalOperation.Or : LogicalOperation.And;
		}

		#endregion

	}

	#endregion

}
