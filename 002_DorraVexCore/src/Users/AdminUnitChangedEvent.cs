using DorraVex.Common.Messaging;
using DorraVex.Core.Entities;

namespace DorraVex.Core.Users
{
	/// <summary>
	/// Событие об изменении участника безопасности.
	/// </summary>
	internal class AdminUnitChangedEvent : INotification
	{
		/// <inheritdoc cref="IEntityEvent.ChangeType"/>
		public EntityChangeType ChangeType { get; set; }

		/// <inheritdoc cref="IEntityEvent.Entity"/>
		public Entity Entity { get; set; }

		/// <inheritdoc cref="IEntityEvent.ModifiedColumnValues"/>
		public EntityColumnValueCollection ModifiedColumnValues { get; set; }
	}
}
