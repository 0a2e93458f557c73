namespace DorraVex.Core.DB
{
	using System;

	#region Interface: IDataIsolationHelper

	/// <summary>
	/// Helper of the data isolation between the external users.
	/// </summary>
	public interface IDataIsolationHelper
	{

		/// <summary>
		/// Returns the condition that isolates the records of the root schema, or null when no isolation applies.
		/// </summary>
		QueryCondition CreateRootSchemaIsolationCondition(UserConnection userConnection, string rootSchemaName,
			string rootSchemaSourceAlias, string primaryColumnName);

		/// <summary>
		/// Registers a record that is not isolated.
		/// </summary>
		void RegisterNonIsolatedRecord(UserConnection userConnection, string schemaName, Guid recordId);

		/// <summary>
		/// Registers a record of an isolated schema.
		/// </summary>
		void RegisterIsolatedSchemaRecord(UserConnection userConnection, string schemaName, Guid recordId);

		/// <summary>
		/// Clears the cache of the isolated entities.
		/// </summary>
		void ClearIsolatedEntitiesCache(UserConnection userConnection);

	}

	#endregion

}
