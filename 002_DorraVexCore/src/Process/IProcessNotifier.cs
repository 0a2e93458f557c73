namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core.Factories;

	/// <summary>
	/// Предоставляет методы для работы с уведомлениями бизнес-процесса.
	/// </summary>
	public interface IProcessNotifier
	{
		/// <summary>
		/// Cancels a notification by its id.
		/// </summary>
		void Cancel(Guid id);

		/// <summary>
		/// Publishes a new notification; Update changes one already published.
		/// </summary>
		void Publish(ProcessElementNotification notification);

		void Update(ProcessElementNotification notification);
	}
}
