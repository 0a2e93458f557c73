namespace DorraVex.Core.Packages
{
	using System;

	/// <summary>
	/// Records which package installed each data row, so that data can be released when the package
	/// is removed.
	/// </summary>
	internal interface IPackageDataHistoryUtilities
    {
        #region Methods: Public

        /// <summary>
        /// Сохраняет сведения о новой записи в истории импорта пакетов.
        /// </summary>
        /// <param name="recordId">Идентификатор записи.</param>
        /// <param name="packageId">Идентификатор пакета, в котором расположена запись.</param>
        /// <param name="schemaUId">Уникальный идентификатор схемы сущности.</param>
        void SaveNewRecordHistory(Guid recordId, Guid packageId, Guid schemaUId);

		/// <summary>
		/// Задает статус неуправляемого состояния справочных пакетных данных в истории импорта пакетов.
		/// </summary>
		/// <param name="packageId">Идентификатор пакета.</param>
		void UninstallPackageData(Guid packageId);

		#endregion Methods: Public
	}
}
