/*
 * Collection of GuidMetaItem entries used as a set of UIds: AddIfNotExists adds a new item only
 * when no existing item has the same UId, found by a linear scan.
 */
using System;
using System.Linq;

namespace DorraVex.Core
{
	/// <exclude/>
	public sealed class GuidMetaItemCollection : FactoryMetaItemCollection<GuidMetaItem>
	{

		#region Constructors: Public
		
		public GuidMetaItemCollection()
		{
		}

		public GuidMetaItemCollection(GuidMetaItemCollection source)
			: base(source)
		{
		}
		#endregion

		#region Methods: Public

		public void AddIfNotExists(System.Guid value)
		{
			if (!Contains(value)) {
				Add(new GuidMetaItem(value));
			}
		}

		public bool Contains(System.Guid value)
		{
			return this.Any(i => i.UId == value);
		}		
		#endregion
	}
}
