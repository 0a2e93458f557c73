/*
 * Declares checks for whether a user's password has expired or needs changing.
 */
namespace DorraVex.Core
{
	using Core.Configuration;
	using DorraVex.Core.Entities;

	public interface IUserPasswordValidator
	{
		bool GetIsPasswordExpired(UserConnection userConnection, SysUserInfo userInfo);
		bool GetIsPasswordNeedChange(Entity userInfo);
	}
}
