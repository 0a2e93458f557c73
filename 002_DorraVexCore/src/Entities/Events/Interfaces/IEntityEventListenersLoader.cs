using System.Collections.Generic;
using System.Reflection;

namespace DorraVex.Core.Entities.Events.Interfaces
{
	/// <summary>
	/// Defines base methods for entity event listeners workflow.
	/// </summary>
	/// <seealso cref="BaseEntityEventListener"/>
	/// <seealso cref="IEntityEventListenerRegistration"/>
	public interface IEntityEventListenersLoader
	{
		/// <summary>
		/// Includes listeners with attribute <see cref="EntityEventListenerAttribute"/> from assembly to load.
		/// </summary>
		/// <param name="assembly">Assembly instance.</param>
		void IncludeListeners(Assembly assembly);

		/// <summary>
		/// Includes listeners types to the load.
		/// </summary>
		/// <param name="registrations">Collection of instances implementing the interface
		/// <see cref="IEntityEventListenerRegistration"/>.</param>
		void IncludeListeners(IEnumerable<IEntityEventListenerRegistration> registrations);

		/// <summary>
		/// Returns all loaded listeners for specified event.
		/// </summary>
		/// <returns>Collection of the <see cref="BaseEntityEventListener"/> implementors, executing listeners.</returns>
		IEnumerable<BaseEntityEventListener> GetListeners(string schemaName);
	}
}
