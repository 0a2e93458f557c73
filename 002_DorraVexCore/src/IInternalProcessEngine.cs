namespace DorraVex.Core
{
	using System;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process;

	/// <summary>
	/// Предоставляет вспомогательные методы процессa.
	/// </summary>
	internal interface IInternalProcessEngine: IProcessEngine
	{
		#region Properties: Internal
		/// <summary>
		/// Менеджер взаимодействии процессов.
		/// </summary>
		IProcessInteractionManager InteractionManager { get; }

		/// <summary>
		/// Storage for entity data used by processes.
		/// </summary>
		IProcessEntityDataStorage ProcessEntityDataStorage { get; }
		#endregion
		#region Methods: Internal
		/// <summary>
		/// Находит активный элемент бизнес-процесса среди запущенных в настоящий момент бизнес-процессов.
		/// </summary>
		/// <param name="uId">Уникальный идентификатор активного элемента бизнес-процесса.</param>
		/// <returns>Активный элемент бизнес-процесса.</returns>
		ProcessActivityInstanceInfo FindRunningActivity(Guid uId);
		
		/// <summary>
		/// Находит бизнес-процесс среди запущенных в настоящий момент.
		/// </summary>
		/// <param name="uId">Уникальный идентификатор бизнес-процесса.</param>
		/// <returns>Бизнес-процесс.</returns>
		ProcessInstanceInfo FindRunningProcess(Guid uId);
		
		/// <summary>
		/// Переводит процесс на подходящий для отображения экземпляр DCM.
		/// Если существует экземпляр DCM для данного значения контента, найденный элемент DCM будет установлен как текущий экземпляр DCM.
		/// Если существует экземпляр DCM для бизнес-процесса, выполняемый в текущий момент, указатель DCM переходит в этот процесс.
		/// Если бизнес-процесс ранее был запущен, новый экземпляр DCM экземпляра бизнес-процесса будет установлен как текущий экземпляр DCM.
		/// Если на странице работа пользователя с параметрами бизнес-процесса, и нет экземпляра DCM для такого значения контента, 
		/// будет создан новый экземпляр DCM, привязанный к странице параметров бизнес-процесса.
		/// </summary>
		/// <param name="options">Параметры действия перехода на подходящий для отображения экземпляр DCM.</param>
		void ChangeToAppropriateDcmInstance(ChangeToAppropriateDcmInstanceOptions options);
		
		/// <summary>
		/// Изменяет состояние элементов бизнес-процесса - активирует.
		/// </summary>
		/// <param name="options">Информация об изменении состояния элементов бизнес-процесса.</param>
		void ChangeProcessElementState(ChangeProcessElementStateOptions options);
		
		/// <summary>
		/// Добавляет слушателя бизнес-процесса.
		/// </summary>
		/// <param name="config">Конфигурация слушателя бизнес-процесса.</param>
		void AddProcessListener(ProcessListenerData config);

		/// <summary>
		/// Удаляет слушателя бизнес-процесса.
		/// </summary>
		/// <param name="processElementUId">Идентификатор элемента-слушателя.</param>
		/// <param name="entity">Объект-хранитель.</param>
		/// <param name="changeType">Тип изменения.</param>
		void RemoveProcessListener(Guid processElementUId, Entity entity, EntityChangeType changeType);

		/// <summary>
		/// Выполняет действие "Показать текущий запуск". 
		/// Если бизнес-процесс выполняется в данный момент, будет выполнено действие "Открыть страницу выполнения процесса".
		/// Если бизнес-процесс не выполняется в настоящий момент, будет выполнено действие "Преобразовать элемент DCM": будет создан экземпляр DCM для данного значения контента, 
		/// а также страница параметров процесса для процессов DCM-only.
		/// </summary>
		/// <param name="processElementUId">Идентификатор элемента-процесса,</param>
		void ExecuteOrOpenExecutionPage(Guid processElementUId);

		/// <summary>
		/// Ищет запущенный процесс по uId DCM-элемента.
		/// </summary>
		/// <param name="elementUId">uId DCM-элемента.</param>
		/// <returns>Найденный процесс или null, если процесс не найден.</returns>
		Process.Process FindDcmInstanceByElementUId(Guid elementUId);

		/// <summary>
		/// Устанавливает слушателя бизнес-процесса Entity.
		/// </summary>
		/// <param name="listenerData">Конфигурация слушателя бизнес-процесса Entity.</param>
		void SetProcessListener(EntityProcessListenerData listenerData);

		#endregion

	}
}
