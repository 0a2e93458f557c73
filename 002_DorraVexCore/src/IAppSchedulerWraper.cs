namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using Quartz;
	using Quartz.Impl;

	/// <summary>
	/// Обертка над объектом планировщика.
	/// </summary>
	public interface IAppSchedulerWraper
	{

		#region Properties: Public

		/// <summary>
		/// Экземпляр текущего планировщика.
		/// </summary>
		IScheduler Instance { get; }

		#endregion

		#region Methods: Public

		/// <summary>
		/// Удаляет задание <paramref name="jobName"/> из группы задач <paramref name="jobGroup"/>.
		/// </summary>
		/// <param name="jobName">Имя задания.</param>
		/// <param name="jobGroup">Группа заданий.</param>
		/// <returns>Возвращает <b>true</b>, если задание <paramref name="jobName"/>
		/// группы заданий <paramref name="jobGroup"/> удалено.</returns>
		bool RemoveJob(string jobName, string jobGroup);

		/// <summary>
		/// Создает задание промежуточного таймера системного бизнес-процесса.
		/// </summary>
		/// <param name="jobName">Имя задания.</param>
		/// <param name="jobGroup">Группа заданий.</param>
		/// <param name="processElementUId">Уникальный идентификатор элемента бизнес-процесса.</param>
		/// <param name="workspaceName">Рабочее пространство.</param>
		/// <param name="userName">Пользователь, выполняющий задание.</param>
		/// <returns>Объект нового задания.</returns>
		JobDetailImpl CreateIntermediateTimerJob(
			string jobName, string jobGroup, string processElementUId,
			string workspaceName, string userName);

		/// <summary>
		/// Создает немедленное задание агента.
		/// </summary>
		/// <typeparam name="T">Тип выполняемого задания.</typeparam>
		/// <param name="jobGroup">Группа заданий.</param>
		/// <param name="workspaceName">Рабочее пространство.</param>
		/// <param name="userName">Пользователь, выполняющий задание.</param>
		///<param name="parameters">Параметры.</param>
		///<param name="isSystemUser">Создать под системным пользователем.</param>
		void ScheduleImmediateJob<T>(
			string jobGroup, string workspaceName, string userName,
			IDictionary<string, object> parameters = null, bool isSystemUser = false);

		/// <summary>
		/// Возвращает признак существования задания <paramref name="jobName"/> в группе
		/// заданий <paramref name="jobGroup"/>.
		/// </summary>
		/// <param name="jobName">Имя задания.</param>
		/// <param name="jobGroup">Группа заданий.</param>
		/// <returns>Возможные значения:
		/// <b>true</b> - если требуемое задание существует,
		/// <b>false</b> - если требуемое задание не существует.</returns>
		bool DoesJobExist(string jobName, string jobGroup);

		/// <summary>
		/// Возвращает признак существования группы заданий <paramref name="jobGroup"/>.
		/// </summary>
		/// <param name="jobGroup">Имя группы заданий.</param>
		bool DoesJobGroupExist(string jobGroup);

		/// <summary>
		/// Удаляет группу заданий с именем <paramref name="jobGroup"/>.
		/// </summary>
		/// <param name="jobGroup">Удаляемая группа заданий.</param>
		void RemoveGroupJobs(string jobGroup);

		/// <summary>
		/// Создает задание типа класса.
		/// </summary>
		/// <param name="className">Имя класса, реализующего <see cref="IJobExecutor"/>.</param>
		/// <param name="jobGroup">Группа заданий.</param>
		/// <param name="workspaceName">Рабочее пространство.</param>
		/// <param name="userName">Пользователь, выполняющий задание.</param>
		/// <param name="parameters">Параметры.</param>
		/// <param name="isSystemUser">Создать под системным пользователем.</param>
		/// <returns>Объект нового задания.</returns>
		IJobDetail CreateClassJob(
			string className, string jobGroup, string workspaceName, string userName,
			IDictionary<string, object> parameters = null,
			bool isSystemUser = false);

		/// <summary>
		/// Создает задание типа класса.
		/// </summary>
		/// <typeparam name="TJobExecutor">Тип выполняемого класса, реализующего <see cref="IJobExecutor"/>.</typeparam>
		/// <param name="jobName">Имя задания.</param>
		/// <param name="jobGroupName">Группа заданий.</param>
		/// <param name="userConnection">Соединение с базой данных.</param>
		/// <param name="parameters">Параметры.</param>
		/// <param name="isSystemUser">Создать под системным пользователем.</param>
		/// <returns>Объект нового задания.</returns>
		IJobDetail CreateClassJob<TJobExecutor>(
			string jobName, string jobGroupName, UserConnection userConnection,
			IDictionary<string, object> parameters = null, bool isSystemUser = true)
			where TJobExecutor : IJobExecutor;

		/// <summary>
		/// Создает задание типа типа.
		/// </summary>
		/// <param name="jobName">Имя задания.</param>
		/// <param name="jobGroup">Группа заданий.</param>
		/// <param name="processName">Имя бизнес-процесса.</param>
		/// <param name="workspaceName">Рабочее пространство.</param>
		/// <param name="userName">Пользователь, выполняющий задание.</param>
		/// <param name="parameters">Параметры.</param>
		/// <param name="isSystemUser">Создать под системным пользователем.</param>
		/// <returns>Объект нового задания.</returns>
		IJobDetail CreateProcessJob(
			string jobName, string jobGroup, string processName,
			string workspaceName, string userName,
			IDictionary<string, object> parameters = null,
			bool isSystemUser = false);

		/// <summary>
		/// Находит планировщик по имени.
		/// </summary>
		/// <param name="schedulerName">Имя планировщика.</param>
		/// <returns>Планировщик.</returns>
		IScheduler FindScheduler(string schedulerName);

		/// <summary>
		/// Создает немедленное задание агента.
		/// </summary>
		/// <param name="jobName">Имя задания.</param>
		/// <param name="jobGroup">Группа заданий.</param>
		/// <param name="processName">Имя бизнес-процесса.</param>
		/// <param name="workspaceName">Рабочее пространство.</param>
		/// <param name="userName">Пользователь, выполняющий задание.</param>
		/// <param name="parameters">Параметры.</param>
		/// <param name="isSystemUser">Создать под системным пользователем.</param>
		void ScheduleImmediateProcessJob(
			string jobName, string jobGroup, string processName,
			string workspaceName, string userName,
			IDictionary<string, object> parameters = null,
			bool isSystemUser = false);

		/// <summary>
		/// Создает регулярное задание агента.
		/// </summary>
		/// <typeparam name="T">Тип выполняемого задания.</typeparam>
		/// <param name="jobGroup">Группа заданий.</param>
		/// <param name="workspaceName">Рабочее пространство.</param>
		/// <param name="userName">Пользователь, выполняющий задание.</param>
		/// <param name="periodInMinutes">Период выполнения.</param>
		///<param name="parameters">Параметры.</param>
		///<param name="isSystemUser">Создать под системным пользователем.</param>
		void ScheduleMinutelyJob<T>(
			string jobGroup, string workspaceName, string userName, int periodInMinutes,
			IDictionary<string, object> parameters = null, bool isSystemUser = false);

		/// <summary>
		/// Создает регулярное задание агента.
		/// </summary>
		/// <param name="jobName">Имя задания.</param>
		/// <param name="jobGroup">Группа заданий.</param>
		/// <param name="processName">Имя бизнес-процесса.</param>
		/// <param name="workspaceName">Рабочее пространство.</param>
		/// <param name="userName">Пользователь, выполняющий задание.</param>
		/// <param name="periodInMinutes">Период выполнения.</param>
		/// <param name="parameters">Параметры.</param>
		/// <param name="isSystemUser">Создать под системным пользователем.</param>
		void ScheduleMinutelyJob(
			string jobName, string jobGroup, string processName,
			string workspaceName, string userName, int periodInMinutes,
			IDictionary<string, object> parameters = null,
			bool isSystemUser = false);

		/// <summary>
		/// Creates the job and schedules it. isCronTrigger chooses between using cronExpression and
		/// the start and end dates. timeZoneId and the misfire flag are handed to the trigger.
		/// </summary>
		void CreateAndScheduleJob<TJobExecutor>(
			string jobName,
			string jobGroupName,
			UserConnection userConnection,
			Dictionary<string, object> parameters,
			bool isCronTrigger,
			string timeZoneId,
			bool isMisFireInstructionFireNow,
			DateTime startDateTime,
			DateTime endDateTime,
			string cronExpression) where TJobExecutor : IJobExecutor;

		/// <summary>
		/// Получает список ключей указанной группы заданий.
		/// </summary>
		/// <param name="jobGroupName">Имя группы заданий (например, ApplicationPurpose.QueueActivity.ToString()).</param>
		List<string> GetJobKeysForJobGroup(string jobGroupName);

		#endregion

	}
}
