/*
 * Maps a record-right operation to the name of the matching global admin operation: Read to
 * select, Edit to update, Delete to delete.
 */
using DorraVex.Common;
using DorraVex.Core.Configuration;

namespace DorraVex.Core.DB
{
	public class AdminOperations
	{
		public const string CanSelectEverything = "CanSelectEverything";
		public const string CanInsertEverything = "CanInsertEverything";
		public const string CanUpdateEverything = "CanUpdateEverything";
		public const string CanDeleteEverything = "CanDeleteEverything";

		public static string FromEntitySchemaRecordRightOperation(EntitySchemaRecordRightOperation operation) {
			switch (operation) {
				case EntitySchemaRecordRightOperation.Read:
					return CanSelectEverything;
				case EntitySchemaRecordRightOperation.Edit:
					return CanUpdateEverything;
				case EntitySchemaRecordRightOperation.Delete:
					return CanDeleteEverything;
			}
			// Any other value has no case above and ends in UnsupportedTypeException, so this
			// mapping never returns CanInsertEverything.
			throw new UnsupportedTypeException(operation.ToString());
		}
	}
}
