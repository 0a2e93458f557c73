namespace DorraVex.Core.Packages
{

	#region Using Directives

	using System;
	using DorraVex.Common;

	#endregion

	/// <summary>
	/// Информация из БД о пакете приложения.
	/// </summary>
	internal class PackageDBInfo
	{
		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="PackageDBInfo"/>.
		/// </summary>
		/// <param name="name">Имя пакета.</param>
		/// <param name="id">Id пакета из таблицы SysPackage.</param>
		/// <param name="uid">UId пакета из таблицы SysPackage.</param>
		/// <param name="maintainer">Имя разработчика (фирмы) пакета.</param>
		/// <param name="installType">Тип инсталляции пакета.</param>
		public PackageDBInfo(Guid id, Guid uid, string name, string maintainer, SysPackageInstallType installType)  {
			// Every instance has non-empty Ids, name and maintainer; a row lacking one of them
			// throws here instead of producing a partial record.
			ValidateUtilities.CheckArgumentEmpty(id, "id");
			ValidateUtilities.CheckArgumentEmpty(uid, "uid");
			ValidateUtilities.CheckArgumentNullOrEmpty(name, "name");
			ValidateUtilities.CheckArgumentNullOrEmpty(maintainer, "maintainer");
			Id = id;
			UId = uid;
			Name = name;
			Maintainer = maintainer;
			InstallType = installType;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Имя пакета.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Id пакета из таблицы SysPackage.
		/// </summary>
		public Guid Id { get; private set; }

		/// <summary>
		/// UId пакета из таблицы SysPackage.
		/// </summary>
		public Guid UId { get; private set; }

		/// <summary>
		/// Имя разработчика (фирмы) пакета.
		/// </summary>
		public string Maintainer { get; private set; }

		/// <summary>
		/// Тип инсталляции пакета.
		/// </summary>
		public SysPackageInstallType InstallType { get; private set; }

		#endregion
	}

}
