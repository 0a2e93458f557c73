/*
 * Declares the SysAdminOperationFolder entity on top of SysBaseFolder, setting its schema name and
 * cloning through its copy constructor.
 */
namespace DorraVex.Core.Configuration
{
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Entities;
	using DorraVex.Core.DB;

	/// <exclude/>
	public class SysAdminOperationFolder : SysBaseFolder
	{
		public SysAdminOperationFolder(UserConnection userConnection) : base(userConnection)
		{
			SchemaName = "SysAdminOperationFolder";
		}

		public SysAdminOperationFolder(SysAdminOperationFolder source): base(source)
		{ }

		/// <summary>
		/// Returns a copy made by the copy constructor.
		/// </summary>
		public override object Clone()
		{
			return new SysAdminOperationFolder(this);
		}
	}
}
