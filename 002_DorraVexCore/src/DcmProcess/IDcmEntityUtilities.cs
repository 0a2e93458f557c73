namespace DorraVex.Core.DcmProcess
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Entities;

	#region Interface: IDcmEntityUtilities

	/// <summary>
	/// Checks records against the case schemas built on their entity.
	/// </summary>
	public interface IDcmEntityUtilities
	{
		/// <summary>
		/// Checks whether the case schema item is enabled and built on the entity.
		/// </summary>
		/// <param name="item">Case schema manager item.</param>
		/// <param name="entitySchemaUId">Entity schema identifier.</param>
		/// <returns>True if the item is enabled for the entity.</returns>
		bool GetIsItemEnabledForEntity(ISchemaManagerItem<DcmSchema> item, Guid entitySchemaUId);

		/// <summary>
		/// Checks whether the changed columns of a record can start or move a case.
		/// </summary>
		/// <param name="entitySchemaUId">Entity schema identifier.</param>
		/// <param name="changedColumns">Changed column values.</param>
		/// <returns>True if a case schema reacts to the change.</returns>
		bool GetCanEntityUseDcm(Guid entitySchemaUId, IEnumerable<EntityColumnValue> changedColumns);

		/// <summary>
		/// Finds the active versions of the enabled case schemas built on the entity.
		/// </summary>
		/// <param name="entitySchemaUId">Entity schema identifier.</param>
		/// <returns>Case schemas.</returns>
		IEnumerable<DcmSchema> FindEnabledDcmSchemas(Guid entitySchemaUId);

		/// <summary>
		/// Checks that the required elements of the stage the record leaves are completed.
		/// </summary>
		/// <param name="entity">Record.</param>
		/// <param name="processListeners">Process listeners of the record.</param>
		/// <returns>True if the record has no validation errors.</returns>
		bool ValidateDcmRequiredElement(Entity entity, Collection<ProcessListener> processListeners);

		/// <summary>
		/// Checks that the current user may move the record to its new stage.
		/// </summary>
		/// <param name="entity">Record.</param>
		/// <param name="processListeners">Process listeners of the record.</param>
		/// <returns>True if the record has no validation errors.</returns>
		bool ValidateDcmStagePermissions(Entity entity, Collection<ProcessListener> processListeners);
	}

	#endregion

}
