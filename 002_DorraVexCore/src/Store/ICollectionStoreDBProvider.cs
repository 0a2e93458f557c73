/*
 * Database-side contract for process collection items, each addressed by process id, parameter
 * path and context id. It supports indexed and whole reads, single and batch adds, and removing
 * the collections of a process.
 */
namespace DorraVex.Core.Store
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;

	internal interface ICollectionStoreDBProvider
	{
		ICompositeObject ReadCollectionItem(Guid processId, string parameterPath, Guid contextId, int index);

		ICompositeObjectList<ICompositeObject> ReadCollection(Guid processId, string parameterPath, Guid contextId);

		void AddCollectionItem(Guid processId, string parameterPath, Guid contextId, int index, ISerializableObject item);

		void RemoveCollections(Guid processId);

		void AddCollectionItems(Guid processId, string parameterPath, Guid contextId, IReadOnlyCollection<ICompositeObject> items);
	}
}
