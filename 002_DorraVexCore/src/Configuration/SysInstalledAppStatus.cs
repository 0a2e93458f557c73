/*
 * Lookup entity for installed app status records, bound to its own schema name when created from a
 * UserConnection.
 */
namespace DorraVex.Core.Configuration
{
	public class SysInstalledAppStatus : SysCodeLookup
	{
		public SysInstalledAppStatus(UserConnection userConnection) : base(userConnection)
		{
			SchemaName = nameof(SysInstalledAppStatus);
		}

		public SysInstalledAppStatus(SysInstalledAppStatus source) : base(source)
		{
		}

		/// <summary>
		/// Copies through the copy constructor, which does not set SchemaName itself.
		/// </summary>
		public override object Clone()
		{
			return new SysInstalledAppStatus(this);
		}
	}
}
