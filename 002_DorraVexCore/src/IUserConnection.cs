/*
 * Declares the internal user connection contract. It exposes the app connection, the current user,
 * request data and request services. It also covers authenticated initialization and setting the
 * user's culture.
 */
using System;
using DorraVex.Common;
using DorraVex.Core.Configuration;
using DorraVex.Core.Store;

namespace DorraVex.Core
{

	internal interface IUserConnection
	{

		AppConnection AppConnection { get; set; }

		SysUserInfo CurrentUser { get; }

		IDataStore RequestData { get; }
		IServiceProvider RequestServices { get; set; }

		void AuthenticatedInitialize();

		/// <summary>
		/// Close takes how the session ended; needRegisterSessionEnd defaults to true when omitted.
		/// </summary>
		void Close(SessionEndMethod sessionEndMethod, bool needRegisterSessionEnd = true);

		void SetCurrentUserCulture();
	}
}
