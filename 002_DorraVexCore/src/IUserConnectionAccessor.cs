/*
 * Declares access to both the current user connection and the system user connection.
 */
namespace DorraVex.Core
{
	internal interface IUserConnectionAccessor
	{
		SystemUserConnection SystemUserConnection { get; }
		UserConnection UserConnection { get; }
	}
}
