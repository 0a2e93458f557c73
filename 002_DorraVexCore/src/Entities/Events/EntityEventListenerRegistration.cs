using System;
using DorraVex.Core.Entities.Events.Interfaces;

namespace DorraVex.Core.Entities.Events
{
	/// <summary>
	/// Provides listener type.
	/// </summary>
	/// <typeparam name="TListener">Entity event listener type.</typeparam>
	internal class EntityEventListenerRegistration<TListener> : IEntityEventListenerRegistration
		where TListener : BaseEntityEventListener
	{
		/// <summary>
		/// Lets a listener be registered by type alone, with no assembly scan.
		/// </summary>
		public Type ListenerType => typeof(TListener);
	}
	
}
