namespace DorraVex.Core
{
	#region Interface: IExecutor
	/// <summary>
	/// Исполняемый объект.
	/// </summary>
	public interface IExecutor {

		/// <summary>
		/// Выполняет действия с переданным соединением с базой данных.
		/// </summary>
		/// <param name="userConnection">Соединение с базой данных.</param>
		void Execute(UserConnection userConnection);
	}
	#endregion

}
