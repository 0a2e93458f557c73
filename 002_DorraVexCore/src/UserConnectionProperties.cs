using System;
using DorraVex.Core.Configuration;

namespace DorraVex.Core
{
	/// <summary>
	/// Свойства создаваемого объекта UserConnection.
	/// </summary>
	public class UserConnectionProperties
	{

		#region Properties: Public 

		/// <summary>
		/// Соединение с приложением.
		/// </summary>
		public AppConnection AppConnection { get; set; }

		/// <summary>
		/// Данные авторизации.
		/// </summary>
		public AuthData AuthData { get; set; }

		/// <summary>
		/// ID сессии.
		/// </summary>
		public string SessionId { get; set; }

		/// <summary>
		/// IP адрес клиента.
		/// </summary>
		public string ClientIP { get; set; }

		/// <summary>
		/// Строковое обозначение программы клиента.
		/// </summary>
		public string UserAgent { get; set; }

		/// <summary>
		/// Признак логирования начала сессии.
		/// </summary>
		public bool LogSessionStart { get; set; } = true;

		/// <summary>
		/// Необходимость проверки срока действия пароля.
		/// <para>Проверка будет осуществлена только для внутренних провайдеров аутентификации.</para>
		/// </summary>
		public bool CheckPasswordExpiry { get; set; }

		/// <summary>
		/// Часовой пояс, под которым зарегистрируется пользователь.
		/// Если параметр задан, то получаемые данные о часовом поясе
		/// пользователя игнорируются.
		/// </summary>
		public TimeZoneInfo TimeZone { get; set; }

		/// <summary>
		/// Признак, является ли клиент мобильным.
		/// </summary>
		public bool IsMobileClient { get; set; }

		#endregion

	}
}
