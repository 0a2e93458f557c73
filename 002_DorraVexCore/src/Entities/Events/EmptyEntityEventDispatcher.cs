/*
 * Provides an entity event dispatcher whose event handling is empty, so no listener action runs.
 */
namespace DorraVex.Core.Entities.Events
{
	internal class EmptyEntityEventDispatcher : EntityEventDispatcher
	{
		#region Constructors: Public

		public EmptyEntityEventDispatcher(Interfaces.IEntityEventListenersLoader loader, string entitySchemaName)
			: base(loader, entitySchemaName)
		{
		}
		#endregion

		#region Methods: Protected

		/// <summary>
		/// The body never calls the action, so no listener receives events routed through this
		/// override.
		/// </summary>
		protected override void HandleEvent(System.Action<BaseEntityEventListener> action)
		{
		}
		#endregion
	}
}
