/*
 * Stands in when entity event listeners are switched off: every lookup returns a new empty list
 * and both include calls do nothing.
 */
using System.Collections.Generic;
using DorraVex.Common;
using DorraVex.Core.Entities.Events.Interfaces;

namespace DorraVex.Core.Entities.Events
{
	internal class EmptyEntityEventListenersLoader : IEntityEventListenersLoader
	{
		public IEnumerable<BaseEntityEventListener> GetListeners(string schemaName) {
			return new List<BaseEntityEventListener>();
		}

		public void IncludeListeners(System.Reflection.Assembly assembly) {
			// It is used on purpose.
		}

		public void IncludeListeners(IEnumerable<IEntityEventListenerRegistration> registrations) {
			// It is used on purpose.
		}
	}
}
