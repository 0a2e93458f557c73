namespace DorraVex.Core
{
	using System;

	/// <summary>
	/// Интерфейс информации о текущем пользователе.
	/// </summary>
	internal interface ICurrentUserInfo
	{

		#region Properties: Public

		/// <summary>
		/// Уникальный идентификатор пользователя.
		/// </summary>
		Guid UserId { get; }

		#endregion

	}
}
