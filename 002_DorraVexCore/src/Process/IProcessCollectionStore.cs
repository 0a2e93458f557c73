/*
 * Declares a delegate that builds a collection store from a process parameter store and a process
 * identifier. It also declares the collection store contract, which reads, appends, saves and
 * removes collections of composite objects addressed by a parameter path.
 */
using System.Collections.Generic;
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Core.Store;

	internal delegate IProcessCollectionStore ObsoleteCollectionStoreFactory(
		IProcessInstanceParameterStore processParameterStore, Guid processUId);
}

namespace DorraVex.Core.Store
{
	using System;
	using DorraVex.Core.Process;

	internal interface IProcessCollectionStore
	{
		bool TryReadCollection(object parameterValue, string parameterPath, out IReadOnlyCollection<ICompositeObject> collection);

		int ReadCollectionCount(string parameterPath);

		ICompositeObject ReadCollectionItem(string parameterPath, int index);

		/// <summary>
		/// The generic constraint requires each appended item to be both a composite object and
		/// serializable.
		/// </summary>
		void AppendCollectionItem<TItem>(Guid contextId, string parameterPath, TItem item)
			where TItem : ICompositeObject, ISerializableObject;

		void RemoveCollections();

		void ActualizeCurrentContextId(string parameterPath, Guid contextId);

		byte[] SaveCollection(string parameterPath, ISerializableObject items);
	}
}
