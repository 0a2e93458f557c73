namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.ObjectModel;
	using DorraVex.Common;
	using DorraVex.Core.Entities;

	#region Interface: IProcessSchemaSignalEvent

	/// <summary>
	/// Provides the methods for getting ans changing the properties of the signal event.
	/// </summary>
	public interface IProcessSchemaSignalEvent : IProcessElementMetaInfo, IProcessParametersMetaInfo, IMetaItem
	{

		#region Properties: Public

		/// <summary>
		/// Provides access to signal caption.
		/// </summary>
		LocalizableString Caption { get; set; }

		/// <summary>
		/// Indicates whether the element waits for a random signal.
		/// </summary>
		bool WaitingRandomSignal { get; set; }

		/// <summary>
		/// Indicates whether the element waits for an operation to be performed over the data.
		/// </summary>
		bool WaitingEntitySignal { get; set; }

		/// <summary>
		/// Provides access to the type of operation to be performed over the data. Used for `WaitingEntitySignal`.
		/// </summary>
		EntityChangeType EntitySignal { get; set; }

		/// <summary>
		/// Provides access to the name of the entity schema. Used for`ProviderType` and `WaitingEntitySignal`.
		/// </summary>
		string Entity { get; set; }

		/// <summary>
		/// Provides access to the signal name.
		/// </summary>
		string Signal { get; set; }

		/// <summary>
		/// Provides access to the entity schema.
		/// </summary>
		Guid EntitySchemaUId { get; set; }

		/// <summary> 
		/// Property indicates whether the item has the EntityChangedColumns property filled. 
		/// </summary>
		bool HasEntityColumnChange { get; set; }

		/// <summary>
		/// Provides access to the list of columns where the data can change.
		/// </summary>
		Collection<string> EntityChangedColumns { get; set; }

		/// <summary>
		/// Specifies the need to provide filtering by columns of the entity.
		/// </summary>
		bool HasEntityFilters { get; set; }

		/// <summary>
		/// Provides access to the filter by columns of the entity.
		/// </summary>
		string EntityFilters { get; set; }

		#endregion

	}

	#endregion

}
