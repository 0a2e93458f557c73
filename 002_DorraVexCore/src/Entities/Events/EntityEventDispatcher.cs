using System;
using System.Collections.Generic;
using DorraVex.Common;
using DorraVex.Core.Entities.Events.Interfaces;
using Common.Logging;

namespace DorraVex.Core.Entities.Events
{
	/// <summary>
	/// Provides logic of managing event listeners.
	/// </summary>
	/// <example>
	/// <code language="C#">
	/// // C# example.
	/// IEntityEventListenersLoader loader;
	/// public override void OnSaved(object sender, EntityAfterEventArgs e) {
	///		_loader.GetListeners(e.EntityColumnValues["SchemaName"].ToString())
	///			.ForEach(x => x.OnSaved(sender, e));
	///	};
	/// </code>
	/// </example>
	/// <seealso cref="EntityEvent"/>
	/// <seealso cref="IEntityEventListenersLoader"/>
	class EntityEventDispatcher
	{
		#region Field: Private

		/// <summary>
		/// Loader and schema name are held until the listeners are first needed.
		/// </summary>
		private IEntityEventListenersLoader _loader;
		private string _entitySchemaName;
		/// <summary>
		/// Stays null until the first event is handled, then holds the loaded list for the life of
		/// this dispatcher.
		/// </summary>
		private IEnumerable<BaseEntityEventListener> _listeners;

		#endregion
		
		#region Constructors: Public

		/// <param name="loader">Instance of the <see cref="IEntityEventListenersLoader"/> class.</param>
		/// <exception cref="ArgumentNullException">parameter <paramref name="loader"/>
		/// is <see langword="null"/>.</exception>
		public EntityEventDispatcher(IEntityEventListenersLoader loader, string entitySchemaName) {
			// Only the loader is checked. A null or empty schema name is passed on, and the loader
			// returns no listeners for it.
			ValidateUtilities.CheckArgumentNull(loader, nameof(loader));
			_entitySchemaName = entitySchemaName;
			_loader = loader;
		}
		
		#endregion
		
		#region Properties: Protected
		
		/// <summary>
		/// Gets or sets event listeners for specified schema.
		/// </summary>
		protected IEnumerable<BaseEntityEventListener> Listeners {
			// Listeners are loaded on first use and cached. This is not thread-safe, so two
			// threads may load twice. The last list written is kept.
			get => _listeners ?? (_listeners = _loader.GetListeners(_entitySchemaName));
			set => _listeners = value;
		}

		#endregion
		
		#region Methods: Protected
		
		/// <summary>
		/// Executes event handling method of event listeners.
		/// </summary>
		/// <param name="action">Action to execute.</param>
		protected virtual void HandleEvent(Action<BaseEntityEventListener> action) {
			// Listeners run in order on the calling thread. An exception from one stops the rest
			// and goes to the caller.
			Listeners.ForEach(action);
		}
		
		#endregion
		
		#region Methods: Public

		/// <summary>
		/// Executes event handling method of event listeners <see cref="BaseEntityEventListener.OnSaved"/>.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		/// <seealso cref="Entity"/>
		public void OnSaved(object sender, EntityAfterEventArgs e) {
			// Each public handler forwards to the listener method of the same name. Overriding
			// HandleEvent changes all of them at once.
			HandleEvent(l => l.OnSaved(sender, e));
		}

		/// <summary>
		/// Executes event handling method of event listeners <see cref="BaseEntityEventListener.OnSaving"/>.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		/// <seealso cref="Entity"/>
		public void OnSaving(object sender, EntityBeforeEventArgs e) {
			HandleEvent(l => l.OnSaving(sender, e));
		}

		/// <summary>
		/// Executes event handling method of event listeners <see cref="BaseEntityEventListener.OnUpdated"/>.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		/// <seealso cref="Entity"/>
		public void OnUpdated(object sender, EntityAfterEventArgs e) {
			HandleEvent(l => l.OnUpdated(sender, e));
		}

		/// <summary>
		/// Executes event handling method of event listeners <see cref="BaseEntityEventListener.OnUpdating"/>.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		/// <seealso cref="Entity"/>
		public void OnUpdating(object sender, EntityBeforeEventArgs e) {
			HandleEvent(l => l.OnUpdating(sender, e));
		}

		/// <summary>
		/// Executes event handling method of event listeners <see cref="BaseEntityEventListener.OnInserting"/>.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		/// <seealso cref="Entity"/>
		public void OnInserting(object sender, EntityBeforeEventArgs e) {
			HandleEvent(l => l.OnInserting(sender, e));
		}

		/// <summary>
		/// Executes event handling method of event listeners <see cref="BaseEntityEventListener.OnInserted"/>.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		/// <seealso cref="Entity"/>
		public void OnInserted(object sender, EntityAfterEventArgs e) {
			HandleEvent(l => l.OnInserted(sender, e));
		}

		/// <summary>
		/// Executes event handling method of event listeners <see cref="BaseEntityEventListener.OnDeleting"/>.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		/// <seealso cref="Entity"/>
		public void OnDeleting(object sender, EntityBeforeEventArgs e) {
			HandleEvent(l => l.OnDeleting(sender, e));
		}

		/// <summary>
		/// Executes event handling method of event listeners <see cref="BaseEntityEventListener.OnDeleted"/>.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		/// <seealso cref="Entity"/>
		public void OnDeleted(object sender, EntityAfterEventArgs e) {
			HandleEvent(l => l.OnDeleted(sender, e));
		}

		/// <summary>
		/// Executes event handling method of event listeners <see cref="BaseEntityEventListener.OnDeleteFailed"/>.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		/// <seealso cref="Entity"/>
		public void OnDeleteFailed(object sender, EntityErrorEventArgs e) {
			HandleEvent(l => l.OnDeleteFailed(sender, e));
		}
		
		#endregion
	}
}
