namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;

	/// <summary>
	/// Represents base process schema manager.
	/// </summary>
	public interface IBaseProcessSchemaManager : ISchemaManager
	{
		/// <summary>
		/// Returns value which indicates the process is active.
		/// </summary>
		bool GetIsProcessEnabled(Guid schemaId);
		
		/// <summary>
		/// Gets indicates the process is active version.
		/// </summary>
		/// <param name="schemaId">The process schema uid.</param>
		/// <returns>True if the process is active version; otherwise - false.</returns>
		bool GetIsActiveVersion(Guid schemaId);

		/// <summary>
		/// Writes a delivered flag for the schema identified by its UId, not by a version id.
		/// </summary>
		void SetIsDeliveredPropertyValue(Guid schemaUId, bool value);

		/// <summary>
		/// Hides the inherited member with the same signature, so a call through this interface
		/// binds here.
		/// </summary>
		new IEnumerable<ISchemaManagerItem> GetAllVersionItems(Guid schemaUId);

		/// <summary>
		/// Returns IBaseProcessSchemaManagerItem by process id.
		/// </summary>
		IBaseProcessSchemaManagerItem GetItemById(Guid schemaId);
		
		/// <summary>
		/// Returns finded parent version of current schema.
		/// </summary>
		/// <param name="schema">Current schema.</param>
		/// <returns>Finded process schema or <see langword="null"/>.</returns>
		BaseProcessSchema FindParentSchema(BaseProcessSchema schema);

		/// <summary>
		/// Returns finded parent item of current schema.
		/// </summary>
		/// <param name="schema">Current schema.</param>
		/// <returns>Finded IBaseProcessSchemaManagerItem or <see langword="null"/>.</returns>
		IBaseProcessSchemaManagerItem FindParentItem(BaseProcessSchema schema);
		
		/// <summary>
		/// Remove IBaseProcessSchemaManagerItem by process id.
		/// </summary>
		/// <param name="userConnection">UserConnection instance.</param>
		/// <param name="processSchemaId">Process schema id.</param>
		[Obsolete("7.13.4 | Method will be removed in upcoming releases")]
		void RemoveRunningProcessData(UserConnection userConnection, Guid processSchemaId);
	}

	/// <summary>
	/// Represents base process schema manager item.
	/// </summary>
	public interface IBaseProcessSchemaManagerItem : ISchemaManagerItem
	{
		/// <summary>
		/// Gets instance of base process schema.
		/// </summary>
		BaseProcessSchema Instance { get; }
		
		/// <summary>
		/// Verifies that constants and variables conform to settings in process schema.
		/// </summary>
		void Verify();
		
		/// <summary>
		/// Verifies that constants and variables conform to settings in process schema.
		/// </summary>
		/// <param name="startType">Process start type.</param>
		void Verify(ProcessStartType startType);
		
		/// <summary>
		/// Returns value which indicates the process is active.
		/// </summary>
		bool GetIsEnabled();
	}
}
