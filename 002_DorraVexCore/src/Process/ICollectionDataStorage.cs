/*
 * Stores the items of collection-valued process parameters, keyed by process instance and
 * parameter id and described by collection metadata. Items are read one at a time by index or all
 * together, written singly or in bulk, and removed per process or for many processes.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using DorraVex.Core.Process.Models;
	using Store;

	interface ICollectionDataStorage
	{
		ICompositeObject ReadCollectionItem(Guid processUId, Guid parameterId, CollectionMetadata collectionMetadata, int index);

		ICompositeObjectList<ICompositeObject> ReadCollectionItems(Guid processUId, Guid parameterId,
			CollectionMetadata collectionHeader);

		/// <summary>
		/// The generic constraint requires an item that is both serializable and composite.
		/// </summary>
		void WriteCollectionItem<TItem>(Guid processUId, Guid parameterId, CollectionMetadata collectionHeader,
			Guid contextId, TItem item) where TItem : ISerializableObject, ICompositeObject;

		void WriteCollectionItems(Guid processUId, Guid parameterId, CollectionMetadata collectionHeader,
			IReadOnlyCollection<ICompositeObject> collection);

		void RemoveCollectionItems(Guid processUId);

		void RemoveCollectionItems(IEnumerable<Guid> processUIds);
	}
}
