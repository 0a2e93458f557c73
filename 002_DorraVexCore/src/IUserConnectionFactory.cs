/*
 * Declares a factory that creates a user connection from connection properties.
 */
namespace DorraVex.Core
{
	internal interface IUserConnectionFactory
	{
		UserConnection CreateUserConnection(UserConnectionProperties properties);
	}
}
