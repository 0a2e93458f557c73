namespace DorraVex.Core.Process
{
	using System;

	/// <summary>
	/// Helper for processing Activity data in SysProcessElementToDo table.
	/// </summary>
	internal interface ISysProcessElementToDoHelper
	{
		/// <summary>
		/// Removes every to-do record that belongs to the given process schema.
		/// </summary>
		void DeleteByProcessSchemaId(Guid processSchemaId);
	}
}
