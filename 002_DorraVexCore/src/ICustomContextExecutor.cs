namespace DorraVex.Core
{
	using System;

	/// <summary>
	/// Интерфейс для исполнения кода в произвольном контексте.
	/// </summary>
	public interface ICustomContextExecutor
	{

		/// <summary>
		/// Возвращает контекст пользователя (если пользователь с текущей учетной записью не существует - метод вернет
		/// <b>null</b>).
		/// </summary>
		/// <param name="userConnection">Экземпляр объекта <see cref="UserConnection" />, для которого получается
		/// контекст пользователя.</param>
		/// <returns>Контекст пользователя.</returns>
		string GetUserContext(UserConnection userConnection);

		/// <summary>
		/// Открывает и устанавливает пользовательское соединение с базой данных, в контексте которого
		/// необходимо выполнить действие <paramref name="action"/> (если указанный пользователь не
		/// существует - код выполняется с текущим контекстом).
		/// </summary>
		/// <param name="userContext">Пользовательский контекст.</param>
		/// <param name="action">Действие, которое необходимо выполнить.</param>
		void Execute(string userContext, Action<UserConnection> action);

	}
}
