/*
 * Turns SysAdminUnit and VwSysAdminUnit entity events into AdminUnitChangedEvent messages
 * published through MessageHub, which AdminUnitRepository handles to refresh its caches.
 */
namespace DorraVex.Core.Users
{
	using DorraVex.Common.Messaging;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Entities.Events;

	/// <summary>
	/// Слушает события участников безопасности и публикует событие об изменении
	/// участника безопасности.
	/// </summary>
	[EntityEventListener(SchemaName = "SysAdminUnit")]
	[EntityEventListener(SchemaName = "VwSysAdminUnit")]
	internal class SysAdminUnitListener : BaseEntityEventListener
	{
		#region Methods: Public

		/// <inheritdoc/>
		public override void OnUpdated(object sender, EntityAfterEventArgs e) {
			base.OnUpdated(sender, e);
			MessageHub.Instance.Publish(new AdminUnitChangedEvent {
				Entity = (Entity)sender,
				ChangeType = EntityChangeType.Updated,
				ModifiedColumnValues = e.ModifiedColumnValues
			});
		}

		/// <summary>
		/// Publishes before the row is deleted, so handlers can still read ContactId from the
		/// entity. ModifiedColumnValues is left unset.
		/// </summary>
		public override void OnDeleting(object sender, EntityBeforeEventArgs e) {
			base.OnDeleting(sender, e);
			MessageHub.Instance.Publish(new AdminUnitChangedEvent {
				Entity = (Entity)sender,
				ChangeType = EntityChangeType.Deleted
			});
		}

		#endregion
	}
}
