namespace DorraVex.Core.Entities.Events.Interfaces
{
	using System;

	#region Interface: IEntityEventListenerRegistration

	/// <summary>
	/// Registration of an entity event listener type.
	/// </summary>
	public interface IEntityEventListenerRegistration
	{

		#region Properties: Public

		/// <summary>
		/// Type of the listener.
		/// </summary>
		Type ListenerType { get; }

		#endregion

	}

	#endregion

}
