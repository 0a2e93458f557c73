namespace DorraVex.Core.Process
{

	#region Using Directives

	using System;
	using DorraVex.Common;

    #endregion

    /// <summary>
	/// Уведомител    процесса.
	/// </summary>
	/// <remarks>
	/// Класс используется для создания уведомлений процесса.
	/// </remarks> 
	public class ProcessNotifier : IProcessNotifier
    {

        #region Fields: Private

        private readonly IProcessNotificationManager _notificationManager;

        #endregion

        #region Constructors: Internal

        /// <summary>
        /// Lets a caller supply the notification manager directly instead of building one from a
        /// user connection.
        /// </summary>
        internal ProcessNotifier(IProcessNotificationManager notificationManager)
        {
            ValidateUtilities.CheckArgumentNull(notificationManager, "notificationManager");
            _notificationManager = notificationManager;
        }

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Конструктор по умолчанию. Устанавливает пользовательское соединение.
		/// </summary>
		/// <param name="userConnection">Пользовательское соединение.</param>
		public ProcessNotifier(UserConnection userConnection) 
		{
            ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
            _notificationManager = new ProcessNotificationManager(userConnection);
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// The same checks run again inside the manager; repeating them here makes a bad
		/// notification fail before the manager is reached.
		/// </summary>
		private static void CheckArgument(ProcessElementNotification notification)
		{
			ValidateUtilities.CheckArgumentNull(notification, "notification");
			ValidateUtilities.CheckArgumentEmpty(notification.Id, "notification.Id");
		}

        #endregion

        #region Methods: Public

        /// <summary>
        /// Отправляет уведомление процессу.
        /// </summary>
        /// <param name="notification">Уведомление процесса.</param>
        public void Publish(ProcessElementNotification notification) 
		{
            CheckArgument(notification);
            _notificationManager.Create(notification);
        }

        /// <summary>
        /// Обновляет состояние выполнения уведомления.
        /// </summary>
        /// <param name="notification">Уведомление.</param>
        /// <remarks>Внутри метода обновляются поля <see cref="ProcessElementNotification.CompletedDateTime"/> 
        /// и <see cref="ProcessElementNotification.CompletedByUserId"/>.</remarks>
        public void Update(ProcessElementNotification notification)
        {
            CheckArgument(notification);
            // The result of the manager's Update is discarded, so a notification that no longer
            // exists is skipped without any signal to the caller.
            _notificationManager.Update(notification);
        }
        #endregion

        /// <summary>
        /// Отменяет (удаляет) уведомление.
        /// </summary>
        /// <param name="id">Идентификатор уведомления.</param>
		public void Cancel(Guid id) 
		{
            // The manager's result is discarded, so cancelling an Id that does not exist has no
            // visible effect.
            _notificationManager.Delete(id);
		}

    }

}
