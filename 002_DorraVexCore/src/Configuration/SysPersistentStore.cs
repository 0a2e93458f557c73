/*
 * Typed entity wrapper over the SysPersistentStore schema, exposing its GroupKey and Key columns
 * as string properties read and written through the base class accessors; Clone copies through the
 * copy constructor.
 */
namespace DorraVex.Core.Configuration
{
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Entities;
	using DorraVex.Core.DB;

	public class SysPersistentStore : SysBaseEntity
	{
		public SysPersistentStore(UserConnection userConnection)
			: base(userConnection)
		{
			SchemaName = "SysPersistentStore";
		}

		public SysPersistentStore(SysPersistentStore source)
			: base(source)
		{ }

		public string GroupKey
		{
			get => GetTypedColumnValue<string>("GroupKey");
			set => SetColumnValue("GroupKey", value);
		}

		public string Key
		{
			get => GetTypedColumnValue<string>("Key");
			set => SetColumnValue("Key", value);
		}

		public override object Clone()
		{
			return new SysPersistentStore(this);
		}
	}
}
