/*
 * Exposes the SysAdminOperation lookup's columns as typed properties. It caches the related folder
 * entity, and SysFolderId and SysFolderName keep that cache in line with the columns.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Entities;
	using DorraVex.Core.DB;

	/// <exclude/>
	public class SysAdminOperation : SysBaseLookup
	{
		/// <summary>
		/// Filled by SysFolder on the first successful lookup and cleared whenever SysFolderId
		/// changes.
		/// </summary>
		private SysAdminOperationFolder _sysFolder;

		public SysAdminOperation(UserConnection userConnection) : base(userConnection)
		{
			SchemaName = "SysAdminOperation";
		}

		public SysAdminOperation(SysAdminOperation source): base(source)
		{ }

		public Guid SysFolderId {
			get {
				return GetTypedColumnValue<Guid>("SysFolderId");
			}
			set {
				SetColumnValue("SysFolderId", value);
				_sysFolder = null;
			}
		}

		public string SysFolderName {
			get {
				return GetTypedColumnValue<string>("SysFolderName");
			}
			set {
				SetColumnValue("SysFolderName", value);
				// The cached folder's Name is updated in place so it matches the column.
				if (_sysFolder != null) {
					_sysFolder.Name = value;
				}
			}
		}

		public SysAdminOperationFolder SysFolder {
			get {
				// If the result is not a SysAdminOperationFolder, the cast gives null and the
				// lookup is repeated on the next read.
				return _sysFolder ?? (_sysFolder = LookupColumnEntities.GetEntity("SysFolder") as SysAdminOperationFolder);
			}
		}

		public bool UseSystemOperationRestrictions {
			get {
				return GetTypedColumnValue<bool>("UseSystemOperationRestrictions");
			}
			set {
				SetColumnValue("UseSystemOperationRestrictions", value);
			}
		}
	}
}
