/*
 * Typed entity wrapper over the SysPrcActualVersion schema, pairing a root version schema id with
 * an actual version schema id as Guid columns read and written through the base class accessors.
 * Clone copies through the copy constructor.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Entities;
	using DorraVex.Core.DB;

	public class SysPrcActualVersion : SysBaseEntity
	{
		public SysPrcActualVersion(UserConnection userConnection)
			: base(userConnection)
		{
			SchemaName = "SysPrcActualVersion";
		}

		public SysPrcActualVersion(SysPrcActualVersion source)
			: base(source)
		{ }

		public Guid RootVersionSchemaId
		{
			get => GetTypedColumnValue<Guid>("RootVersionSchemaId");
			set => SetColumnValue("RootVersionSchemaId", value);
		}

		public Guid ActualVersionSchemaId
		{
			get => GetTypedColumnValue<Guid>("ActualVersionSchemaId");
			set => SetColumnValue("ActualVersionSchemaId", value);
		}

		public override object Clone()
		{
			return new SysPrcActualVersion(this);
		}
	}
}
