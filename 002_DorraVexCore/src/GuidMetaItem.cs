/*
 * Metadata item that holds just a Guid UId; Clone copies through the copying constructor, and one
 * constructor sets UId directly.
 */
namespace DorraVex.Core
{
	/// <exclude/>
	public sealed class GuidMetaItem : MetaItem
	{

		#region Constructors: Public
		
		public GuidMetaItem()
		{
		}

		public GuidMetaItem(GuidMetaItem source)
			: base(source)
		{
		}

		public GuidMetaItem(System.Guid uid)
		{
			UId = uid;
		}
		#endregion

		#region Methods: Pubilc
		public override object Clone()
		{
			return new GuidMetaItem(this);
		}		
		#endregion
	}		
}
