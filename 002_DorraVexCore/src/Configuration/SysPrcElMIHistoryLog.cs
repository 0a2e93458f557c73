/*
 * Inherits every member of SysPrcElMILog, adds none, and only points the entity at the
 * SysPrcElMIHistoryLog schema; Clone is overridden so copies keep this derived type.
 */
namespace DorraVex.Core.Configuration
{
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Entities;
	using DorraVex.Core.DB;

	public class SysPrcElMIHistoryLog : SysPrcElMILog
	{
		public SysPrcElMIHistoryLog(UserConnection userConnection)
			: base(userConnection)
		{
			SchemaName = "SysPrcElMIHistoryLog";
		}

		public SysPrcElMIHistoryLog(SysPrcElMIHistoryLog source)
			: base(source)
		{ }

		public override object Clone()
		{
			return new SysPrcElMIHistoryLog(this);
		}
	}
}
