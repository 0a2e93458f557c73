namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Core.Entities;

	#region Interface: IProcessSignalEvent

	/// <summary> 
	/// Provides access to the properties of the signal event.
	/// </summary>
	public interface IProcessSignalEvent
	{

		#region Properties: Public

		/// <summary>
		/// Indicates whether the element waits for a random signal.
		/// </summary>
		bool WaitingRandomSignal { get; set; }

		/// <summary>
		/// Provides access to the necessity of waiting for data operation for this item.
		/// </summary>
		bool WaitingEntitySignal { get; set; }

		/// <summary>
		/// Entity identifier of the API type.
		/// </summary>
		Guid EntitySchemaUId { get; set; }

		/// <summary>
		/// Type of operation with the data specified for this item.
		/// </summary>
		EntityChangeType EntitySignal { get; set; }

		/// <summary>
		/// Identifier of the entity record to be tracked by the signal event.
		/// </summary>
		Guid RecordId { get; set; }

		/// <summary>
		/// Provides access to the list of columns where the data can change.
		/// </summary>
		string EntityChangedColumns { get; set; }

		/// <summary> 
		/// Indicates whether the item has the EntityChangedColumns property filled. 
		/// </summary> 
		bool HasEntityColumnChange { get; set; }

		/// <summary>
		/// Specifies the need to provide filtering by columns of the entity.
		/// </summary>
		bool HasEntityFilters { get; set; }

		/// <summary>
		/// Provides access to the filter by columns of the entity.
		/// </summary>
		string EntityFilters { get; }

		#endregion

	}

	#endregion

}
