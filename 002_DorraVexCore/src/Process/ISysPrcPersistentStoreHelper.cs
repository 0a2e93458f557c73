namespace DorraVex.Core.Process
{
	using System;

	/// <summary>
	/// Service that provides work with persistent process store.
	/// </summary>
	internal interface ISysPrcPersistentStoreHelper
	{
		#region Methods: Public

		/// <summary>
		/// Deletes parameter store data by the process schema ID.
		/// </summary>
		/// <param name="processSchemaId">Process schema ID whose data will be deleted.</param>
		void DeleteByProcessSchemaId(Guid processSchemaId);

		#endregion
	}
}
