namespace DorraVex.Core
{
	/// <summary>
	/// Фабрика создания определителя возможности редактирования пакета.
	/// </summary>
	internal interface IEditablePackageDeterminerFactory
	{
		/// <summary>
		/// Возвращает определитель возможности редактирования пакета.
		/// </summary>
		/// <returns>Определитель возможности редактирования пакета.</returns>
		IEditablePackageDeterminer GetDeterminer();
	}
}
