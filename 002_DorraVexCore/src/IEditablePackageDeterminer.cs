namespace DorraVex.Core
{
	using DorraVex.Core.Packages;

	/// <summary>
	/// Определитель возможности редактирования пакета.
	/// </summary>
	internal interface IEditablePackageDeterminer
	{
		/// <summary>
		/// Получает признак возможности редактирования пакета.
		/// </summary>
		/// <param name="package">Пакет для определения возможности редактирования.</param>
		/// <returns>Признак возможности редактирования пакета.</returns>
		bool GetIsPackageEditable(Package package);
	}
}
