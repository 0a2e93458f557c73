/*
 * Builds the user identity for outgoing bus messages and resolves a message bus for a user
 * connection, wrapping that identity in a send context.
 */
using System;
using DorraVex.Common;
using DorraVex.Core;
using DorraVex.ServiceBus;
using Microsoft.Extensions.DependencyInjection;

namespace DorraVex.Core.ServiceBus
{
	public static class BusUtils
	{
		/// <summary>
		/// An empty user name falls back to UserContext.Nobody only when the system-user background
		/// feature is on. When it is off, an empty name throws with a localized message. Otherwise
		/// the context takes the name, the session, the current culture name and the external
		/// access id.
		/// </summary>
		internal static UserContext CreateUserContext(string userName, string sessionId,
			Guid externalAccessId) {
			bool isGuestUserFlow = GlobalAppSettings.FeatureUseSystemUserForBackgroundExecution;
			if (string.IsNullOrEmpty(userName) && isGuestUserFlow) {
				return UserContext.Nobody;
			}
			if (!isGuestUserFlow && string.IsNullOrEmpty(userName)) {
				throw new InvalidOperationException(
					(string)new LocalizableString("DorraVex.ServiceBus",
										"Exception.IdentityForBackgroundOperationNotFound"));
			}
			return new UserContext(userName, sessionId,
				GeneralResourceStorage.CurrentCulture.Name, externalAccessId);
		}

		/// <summary>
		/// Resolves the bus factory from the connection's request services on each call and creates
		/// a bus bound to the connection's current user.
		/// </summary>
		public static global::CyviVan.Messaging.MessageBus.IBus GetMessageBus(this UserConnection source) {
			global::CyviVan.Messaging.MessageBus.IBusFactory<global::DorraVex.ServiceBus.Abstractions.SendContext> busFactory =
				source.RequestServices.GetService<global::CyviVan.Messaging.MessageBus.IBusFactory<global::DorraVex.ServiceBus.Abstractions.SendContext>>();

			global::DorraVex.ServiceBus.Abstractions.SendContext sendContext =
				new global::DorraVex.ServiceBus.Abstractions.SendContext(CreateUserContext(source.CurrentUser.Name, source.SessionId, source.ExternalAccessId));
			return busFactory.Create(sendContext);
		}
	}
}
