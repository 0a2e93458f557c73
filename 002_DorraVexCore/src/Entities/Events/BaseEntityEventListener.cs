using System;
using DorraVex.Core.Entities.AsyncOperations;
using DorraVex.Core.Entities.Events.Interfaces;

namespace DorraVex.Core.Entities.Events
{
	/// <summary>
	/// Base entity event listener.
	/// </summary>
	/// <example>
	/// Example of using.
	/// <code language="C#">
	/// [EntityEventListener(SchemaName = "Contact")]
	/// public partial class ContactEventListener : BaseEntityEventListener
	/// {
	///     public override void OnSaved(object sender, EntityAfterEventArgs e) {
	///         var contact = (Entity)sender;
	///         var name = contact.GetTypedColumnValue&lt;string&gt;("Name");
	///         Log.Debug(name);
	///     }
	/// }
	/// </code>
	/// </example>
	/// <seealso cref="Entity"/>
	/// <seealso cref="EntityEventListener"/>
	/// <seealso cref="EntityEventListenerAttribute"/>
	/// <seealso cref="EntityEventAsyncOperationArgs"/>
	public abstract class BaseEntityEventListener
	{
		/// <summary>
		/// Called when before saving the record.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		/// <remarks>
		/// Called before the entity is saved, regardless of whether it is inserted or updated.
		/// </remarks>
		public virtual void OnSaving(object sender, EntityBeforeEventArgs e) {
			// It is used on purpose.
		}

		/// <summary>
		/// Called when after saving the record.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		/// <remarks>
		/// Called after the entity is saved, regardless of whether it is inserted or updated.
		/// </remarks>
		public virtual void OnSaved(object sender, EntityAfterEventArgs e) {
			// It is used on purpose.
		}

		/// <summary>
		/// Called when before save the updated record.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		/// <remarks>
		/// Called before the <see cref="Entity"/> Update method.
		/// </remarks>
		/// <example>Sample of using.
		/// <code language="C#">
		/// public override void OnUpdating(object sender, EntityBeforeEventArgs e) {
		///     if (!TryGetEntity(e, out var entity)) {
		///         return;
		///     }
		///     if (!entity.TryGetOldValue("Id", out var oldValue) ||
		///         entity.TryGetValue("Id", out var value) || oldValue?.Equals(value) == true) {
		///         return;
		///     }
		///     _entity.SetDefColumnValues();
		///     _entity.SetColumnValue("SomeColumn", value);
		///     if(entity.IsNew()) {
		///         _entity.Insert();
		///         return;
		///     }
		///     _entity.Update();
		/// }
		/// </code>
		/// </example>
		/// <seealso cref="Entity"/>
		public virtual void OnUpdating(object sender, EntityBeforeEventArgs e) {
			// It is used on purpose.
		}

		/// <summary>
		/// Called when after save the updated record.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		/// <remarks>
		/// Called after the <see cref="Entity"/> Update method.
		/// </remarks>
		/// <example>Sample of using.
		/// <code language="C#">
		/// public override void OnUpdated(object sender, EntityAfterEventArgs e) {
		///     if (!TryGetEntity(e, out var entity)) {
		///         return;
		///     }
		///     if (!entity.TryGetOldValue("Phone", out var oldValue) ||
		///         entity.TryGetValue("Phone", out var value) || oldValue?.Equals(value) == true) {
		///         return;
		///     }
		///     &lt;Do something&gt;
		/// }
		/// </code>
		/// </example>
		/// <seealso cref="Entity"/>
		public virtual void OnUpdated(object sender, EntityAfterEventArgs e) {
			// It is used on purpose.
		}

		/// <summary>
		/// Called when before insert new record.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		/// <remarks>
		/// Called before the <see cref="Entity"/> Insert method.
		/// </remarks>
		/// <example>Sample of using.
		/// <code language="C#">
		/// public override void OnInserting(object sender, EntityBeforeEventArgs e) {
		///     if (!TryGetEntity(e, out var entity)) {
		///         return;
		///     }
		///     entity.SetColumnValue("Address", "Some address.");
		/// }
		/// </code>
		/// </example>
		/// <seealso cref="Entity"/>
		public virtual void OnInserting(object sender, EntityBeforeEventArgs e) {
			// It is used on purpose.
		}

		/// <summary>
		/// Called when after insert the new record.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		/// <remarks>
		/// Called after the <see cref="Entity"/> Insert method.
		/// </remarks>
		/// <example>Sample of using.
		/// <code language="C#">
		/// public override void OnInserted(object sender, EntityAfterEventArgs e) {
		///     if (!TryGetEntity(e, out var entity)) {
		///         return;
		///     }
		///     var id = entity.GetTypedColumnValue&lt;Guid&gt;("Id");
		///     &lt;Do something&gt;
		/// }
		/// </code>
		/// </example>
		/// <seealso cref="Entity"/>
		public virtual void OnInserted(object sender, EntityAfterEventArgs e) {
			// It is used on purpose.
		}

		/// <summary>
		/// Called when before deleting record.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		/// <remarks>
		/// Called before the <see cref="Entity"/> Delete method.
		/// </remarks>
		/// <example>Sample of using.
		/// <code language="C#">
		/// public override void OnDeleting(object sender, EntityBeforeEventArgs e) {
		///     if (!TryGetEntity(e, out var entity)) {
		///         return;
		///     }
		///     entity.GetColumnUniqueValue("Name");
		///     &lt;Do something&gt;
		/// }
		/// </code>
		/// </example>
		/// <seealso cref="Entity"/>
		public virtual void OnDeleting(object sender, EntityBeforeEventArgs e) {
			// It is used on purpose.
		}

		/// <summary>
		/// Called when after delete the record.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		/// <remarks>
		/// Called after the <see cref="Entity"/> Delete method.
		/// </remarks>
		/// <example>Sample of using.
		/// <code language="C#">
		/// public override void OnDeleted(object sender, EntityAfterEventArgs e) {
		///     if (!TryGetEntity(e, out var entity)) {
		///         return;
		///     }
		///     var name = entity.GetTypedColumnValue&lt;string&gt;("Name");
		///     &lt;Delete linked records&gt;
		/// }
		/// </code>
		/// </example>
		/// <seealso cref="Entity"/>
		public virtual void OnDeleted(object sender, EntityAfterEventArgs e) {
			// It is used on purpose.
		}

		/// <summary>
		/// Called when an error occurred during deletion.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		/// <remarks>
		/// Called if an error occurred during the execution of the <see cref="Entity"/> Delete method.
		/// </remarks>
		/// <seealso cref="Entity"/>
		public virtual void OnDeleteFailed(object sender, EntityErrorEventArgs e) {
			// It is used on purpose.
		}
	}

}
