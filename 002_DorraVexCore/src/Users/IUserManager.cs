/*
 * Declares try-style lookups that resolve a name to a SysAdminUnit, with or without a UserType
 * filter.
 */
namespace DorraVex.Core.Users
{
	using DorraVex.Core.Configuration;

	internal interface IUserManager
	{
		bool TryGetUser(string name, UserType type, out SysAdminUnit sysAdminUnit);
		bool TryGetUserIgnoreType(string name, out SysAdminUnit sysAdminUnit);

	}
}
