namespace DorraVex.Core.DB
{
	using System;

	#region Interface: IRightsStorage

	/// <summary>
	/// Storage of the record rights of the owners.
	/// </summary>
	public interface IRightsStorage
	{

		/// <summary>
		/// Registers the rights of the owner on the record.
		/// </summary>
		void RegisterOwnerRecordRights(string recordRightsSchemaName, Guid recordId, Guid ownerId);

		/// <summary>
		/// Registers the rights of the owner administration unit on the record.
		/// </summary>
		void RegisterOwnerAdminUnitRecordRights(string recordRightsSchemaName, Guid recordId, Guid adminUnitId);

		/// <summary>
		/// Updates the rights of the owner on the record.
		/// </summary>
		void UpdateOwnerRecordRights(string recordRightsSchemaName, Guid recordId, Guid ownerId);

		/// <summary>
		/// Updates the rights of the owner administration unit on the record.
		/// </summary>
		void UpdateOwnerAdminUnitRecordRights(string recordRightsSchemaName, Guid recordId, Guid roleId);

		/// <summary>
		/// Deletes the rights of the owner on the record.
		/// </summary>
		void DeleteOwnerRecordRights(string recordRightsSchemaName, Guid recordId);

		/// <summary>
		/// Deletes the rights of the owner administration unit on the record.
		/// </summary>
		void DeleteOwnerAdminUnitRecordRights(string recordRightsSchemaName, Guid recordId);

		/// <summary>
		/// Returns the sources of the record rights.
		/// </summary>
		EntitySchemaRecordRightSource GetRecordRightsSource();

	}

	#endregion

}
