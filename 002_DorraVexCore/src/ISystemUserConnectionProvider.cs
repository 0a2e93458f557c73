/*
 * Declares a disposable provider of the system user connection, with Initialize taking a doLogin
 * flag.
 */
namespace DorraVex.Core
{
	using System;

	internal interface ISystemUserConnectionProvider : IDisposable
	{

		SystemUserConnection GetInstance();

		void Initialize(bool doLogin);
	}
}
