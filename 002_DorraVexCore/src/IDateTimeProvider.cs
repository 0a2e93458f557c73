namespace DorraVex.Core
{
	using System;

	/// <summary>
	/// Сервис, который может хранить и возвращать дату и время.
	/// </summary>
	public interface IDateTimeProvider {

		/// <summary>
		/// Возвращает текущую дату и время по UTC.
		/// </summary>
		DateTime UtcNow { get; }

		/// <summary>
		/// Возвращает дату и время, зависящие от текущей даты и указанного времени.
		/// </summary>
		/// <param name="time">Время.</param>
		/// <returns>Дата и время.</returns>
		DateTime ToDateTime(TimeSpan time);
	}
}
