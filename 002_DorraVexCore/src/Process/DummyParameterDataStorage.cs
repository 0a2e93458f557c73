/*
 * An implementation of both storage interfaces that holds no data. Its two parameter reads return
 * nothing found, and every write, removal and collection read throws NotImplementedException.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using DorraVex.Core.Process.Models;

	internal class DummyParameterDataStorage : IParameterDataStorage, ICollectionDataStorage
	{
		/// <summary>
		/// A new empty dictionary is returned on each call, so a caller that changes it does not
		/// affect later calls.
		/// </summary>
		public IDictionary<string, ProcessParameterInfo> GetParametersInfo(Guid processUId, BaseProcessSchema baseProcessSchema) {
			return new Dictionary<string, ProcessParameterInfo>();
		}

		public void SaveParameterData(Guid processUId, BaseProcessSchema baseProcessSchema, IReadOnlyCollection<ParameterData> parametersData){
			throw new NotImplementedException();
		}

		public void RemoveParametersData(Guid processUId){
			throw new NotImplementedException();
		}

		/// <summary>
		/// Returns None for every path, so a lookup through this storage never finds a value.
		/// </summary>
		public Option<object> GetParameterData(Guid processUId, string path, BaseProcessSchema baseProcessSchema)
		{
			return Option<object>.None;
		}

		/// <summary>
		/// Unlike the parameter reads above, collection reads are not answered with an empty
		/// result; they throw.
		/// </summary>
		public ICompositeObject ReadCollectionItem(Guid processUId, Guid parameterId, CollectionMetadata collectionMetadata, int index)
		{
			throw new NotImplementedException();
		}

		public ICompositeObjectList<ICompositeObject> ReadCollectionItems(Guid processUId, Guid parameterId, CollectionMetadata collectionHeader)
		{
			throw new NotImplementedException();
		}

		public void WriteCollectionItem<TItem>(Guid processUId, Guid parameterId, CollectionMetadata collectionHeader, Guid contextId, TItem item)
				where TItem : ISerializableObject, ICompositeObject{
			throw new NotImplementedException();
		}

		public void WriteCollectionItems(Guid processUId, Guid parameterId, CollectionMetadata collectionHeader, IReadOnlyCollection<ICompositeObject> collection){
			throw new NotImplementedException();
		}

		public void RemoveCollectionItems(Guid processUId) {
			throw new NotImplementedException();
		}

		public void RemoveCollectionItems(IEnumerable<Guid> processUIds)
		{
			throw new NotImplementedException();
		}
	}

}
