/*
 * Stores operation rights on a root process schema for each administrative unit. It can find, add
 * and update rights, where an update goes by id and carries a can-execute flag. It can also delete
 * one grantee or all of them, change position, and check whether rights exist. Add and update take
 * the current contact id.
 */
namespace DorraVex.Core.Process
{
	using System;

	interface IProcessRightsStorage
	{
		ProcessSchemaOperationRight FindSchemaOperationRight(Guid rootSchemaUId, Guid adminUnitId);
		
		void AddSchemaOperationRights(Guid rootSchemaUId, Guid adminUnitId, bool canExecute, Guid currentContactId);
		
		void UpdateSchemaOperationRights(Guid id, Guid currentContactId, bool canExecute);
		
		void DeleteSchemaOperationGrantee(Guid rootSchemaUId, Guid adminUnitId);
		
		void DeleteSchemaOperationGrantees(Guid rootSchemaUId);
		
		void ChangeSchemaOperationRightsPosition(Guid id, int position);
		
		bool HasSchemaOperationRights(Guid rootSchemaUId, Guid adminUnitId);
	}
}
