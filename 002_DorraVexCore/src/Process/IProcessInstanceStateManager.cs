namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Предоставляет возможности получения временно созданных в рамках запроса (например, Web-запроса) состояний процессов (бизнес-процессов).
	/// </summary>
	interface IProcessInstanceStateManager
	{
		/// <summary>
		/// Инициализировать менеджер деталями подключения.
		/// </summary>
		void Initialize(UserConnection userConnection);
		
		/// <summary>
		/// Установить факт выполнения процесса.
		/// </summary>
		void SetProcess(Process process);
		
		/// <summary>
		/// Извлекает из кэша временно созданный процесс по идентификатору.
		/// </summary>
		bool TryGetProcess(string processUId, out Process process);
		
		/// <summary>
		/// Удаляет процесс по идентификатору.
		/// </summary>
		bool RemoveProcess(string processUId);
		
		/// <summary>
		/// Удаляет запись данных о процессе по id основного процесса.
		/// </summary>
		void RemoveSubProcessPropertiesDataByOwnerProcessUId(string ownerProcessUId);
		
		/// <summary>
		/// With the findInDB flag set, the lookup can go to the database as well as the in-memory
		/// cache.
		/// </summary>
		Process FindProcessByUId(string processUId, bool findInDB);
	
		/// <summary>
		/// Strict counterpart of FindProcessByUId.
		/// </summary>
		Process GetProcessByUId(string processUId, bool findInDB);

		/// <summary>
		/// Keys in the exclusion set are left out of the result.
		/// </summary>
		IEnumerable<Process> GetEmbeddedProcesses(HashSet<string> excludeKeySet);

		/// <summary>
		/// Возвращает словарь свойств процесса по идентификатору.
		/// </summary>
		Dictionary<string, string> FindProcessPropertiesDataByUId(string processUId);
		
		/// <summary>
		/// Устанавливает процессу данные полей только для чтения.
		/// </summary>
		void SetProcessPropertiesData(Process process);
		
		/// <summary>
		/// Удаляет свойства процесса по идентификатору.
		/// </summary>
		bool RemoveProcessPropertiesData(string processUId);
		
		/// <summary>
		/// Finds a running activity by its UId.
		/// </summary>
		ProcessActivityInstanceInfo FindRunningActivity(Guid uId);
		
		/// <summary>
		/// Finds a running process by its UId.
		/// </summary>
		ProcessInstanceInfo FindRunningProcess(Guid uId);
	}
}
