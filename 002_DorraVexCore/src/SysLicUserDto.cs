using System;

namespace DorraVex.Core
{
	using System;

	/// <summary>
	/// Класс-контейнер для хранения данных из схемы влидации и активации
	/// </summary>
	public class SysLicUserDto
	{

		/// <summary>
		/// Id пользователя
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Имя пользователя
		/// </summary>
		public string Name { get; set; }
	}
}
