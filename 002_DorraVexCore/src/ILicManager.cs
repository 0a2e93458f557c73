namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.IO;

	/// <summary>
	/// Предоставляет доступ к методам работы с лицензиями.
	/// </summary>
	public interface ILicManager
	{
		#region Properties: Public

		/// <summary>
		/// Идентификатор клиента.
		/// </summary>
		string CustomerId { get; }

		#endregion

		#region Methods: Public

		/// <summary>
		/// Возвращает идентификатор аккаунта клиента.
		/// </summary>
		Guid GetCustomerAccountId();

		/// <summary>
		/// Загружает лицензию с ключом доступа из потока <paramref name="stream"/>.
		/// </summary>
		/// <param name="stream">Поток, содержащий ключ доступа.</param>
		/// <returns>Возвращает <b>true</b>, если лицензия успешно загружена.</returns>
		bool LoadLicense(Stream stream);

		/// <summary>
		/// Добавляет лицензии пользователем.
		/// </summary>
		/// <param name="licPackageName">Имя лицензионного ключа.</param>
		/// <param name="currentUserId">Текущий пользователь.</param>
		void AddLicensesToActiveUsers(string licPackageName, Guid currentUserId);

		/// <summary>
		/// Добавляет доступные лицензии пользователям при их наличии.
		/// </summary>
		/// <param name="userConnection">Соединение с базой данных.</param>
		/// <param name="userIds">Идентификаторы пользователей.</param>
		/// <param name="packageIds">Лицензии, которые необходимо добавить.</param>
		void AddUsersAvailableLicences(UserConnection userConnection, IEnumerable<Guid> userIds, IEnumerable<Guid> packageIds);

		/// <summary>
		/// Удаляет указанные лицензии у пользователей.
		/// </summary>
		/// <param name="userConnection">Соединение с базой данных.</param>
		/// <param name="userIds">Идентификаторы пользователей.</param>
		/// <param name="packageIds">Идентификаторы лицензий.</param>
		void DeleteUsersLicenses(UserConnection userConnection, IEnumerable<Guid> userIds, IEnumerable<Guid> packageIds);

		/// <summary>
		/// Добавляет лицензию для указанного пользователя.
		/// </summary>
		/// <param name="userConnection">Соединение с базой данных.</param>
		/// <param name="userId">Идентификатор пользователя.</param>
	 	/// <param name="licPackageId">Идентификатор лицензии.</param>
		/// <returns>Возможные значения:
		/// <b>true</b> - лицензия была успешно добавлена;
		/// <b>false</b> - лицензия не была добавлена в связи с ограничениями лицензирования.</returns>
		bool AddUserLicense(UserConnection userConnection, Guid userId, Guid licPackageId);

		/// <summary>
		/// Удаляет у пользователя лицензию по <paramref name="userId"/> и <paramref name="licPackageId"/>.
		/// </summary>
		/// <param name="userConnection">Соединение с базой данных.</param>
		/// <param name="userId">Идентификатор пользователя.</param>
		/// <param name="licPackageId">Идентификатор лицензии.</param>
		/// <returns>Возможные значения:
		/// <b>true</b> - лицензия была успешно удалена;
		/// <b>false</b> - лицензия не была удалена.</returns>
		bool DeleteUserLicense(UserConnection userConnection, Guid userId, Guid licPackageId);

		/// <summary>
		/// Удаляет все лицензии, если <paramref name="userName"/> == null, или только лицензии указанного пользователя.
		/// </summary>
		/// <param name="userConnection">Соединение с базой данных.</param>
		/// <param name="userName">Имя пользователя.</param>
		void DeleteLicenses(UserConnection userConnection, string userName = null);

		#endregion

	}
}
