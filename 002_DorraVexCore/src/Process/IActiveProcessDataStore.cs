namespace DorraVex.Core.Process
{
    using System.Collections.Generic;

    /// <summary>
    /// Контейнер для хранения активных процессов.
    /// </summary>
    internal interface IActiveProcessDataStore
    {
        #region Methods: Public
        /// <summary>
        /// Запрашивает из контейнера процессы, соответсвующие родительскому процессу, определенному через family tree.
        /// </summary>
        /// <param name="excludeKeySet">Коллекция ключей для активных процессов, которые нужно исключить из возвращаемых процессов.</param>
        IEnumerable<Process> GetEmbeddedProcesses(HashSet<string> excludeKeySet);

        /// <summary>
        /// Упаковывает процесс в контейнер.
        /// </summary>
        /// <param name="process">Процесс.</param>
        void Set(Process process);

        /// <summary>
        /// Удаляет процесс из контейнера согласно ключу элемента.
        /// </summary>
        /// <param name="key">Ключ элемента.</param>
        /// <returns>True, если удаление успешно.</returns>
        bool Remove(string key);

        /// <summary>
        /// Пытается получить значение по ключу.
        /// </summary>
        /// <param name="key">Ключ записи.</param>
        /// <param name="value">Процесс.</param>
        /// <returns>True, если процесс получен.</returns>
        bool TryGetValue(string key, out Process value);
        #endregion
    }
}
