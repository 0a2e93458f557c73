namespace DorraVex.Core.Packages
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;

	/// <summary>
	/// Импортер сборки пакета.
	/// </summary>
	internal class PackageReferenceAssemblyImporter : IPackageReferenceAssemblyImporter
	{

		#region Constants: Private

		/// <summary>
		/// Имя менеджера ресурсов.
		/// </summary>
		private const string ResourceManagerName = "DorraVex.Core";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Пользовательское подключение.
		/// </summary>
		private readonly UserConnection _userConnection;

		/// <summary>
		/// Загрузчик метаданных сборки.
		/// </summary>
		private readonly IAssemblyMetadataLoader _metadataLoader;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Конструктор для импорта сборки пакета.
		/// </summary>
		/// <param name="userConnection">Подключение.</param>
		/// <param name="metadataLoader">Загрузчик метаданных сборки.</param>
		public PackageReferenceAssemblyImporter(UserConnection userConnection, IAssemblyMetadataLoader metadataLoader)
		{
			// No null checks are done here; a null connection or loader fails only when first
			// used.
			_userConnection = userConnection;
			_metadataLoader = metadataLoader;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Возвращает идентификатор пакета с проверкой того, что пакет существует.
		/// </summary>
		/// <param name="packageUId">Уникальный индентификатор пакета.</param>
		/// <returns>Идентификатор пакета.</returns>
		private (Guid, string) GetPackage(Guid packageUId)
		{
			var package = new SysPackage(_userConnection);
			// Only Id and Name are fetched, since those are all the import needs. A missing UId
			// becomes an ImportException that includes the UId.
			if(!package.FetchFromDB("UId", packageUId, 
				new [] { "Id", "Name" }, true))
			{
				throw new ImportException(
					string.Format((string)new LocalizableString(ResourceManagerName, "PackageReferenceAssemblyImporter.Error.PackageNotFound"),
					packageUId.ToString()));
			}
			return (package.Id, package.Name);
		}

		/// <summary>
		/// Проверяет является ли пакет с указанным идентификатором - сторонним.
		/// </summary>
		/// <param name="fileName">Имя файла.</param>
		/// <param name="package">Информация о пакете для платформенной сборки.</param>
		private void CheckIsPackageForeign(string fileName, (Guid, string) package)
		{
			// Assemblies cannot be imported into foreign packages; the message names both the file
			// and the package.
			if(WorkspaceUtilities.GetIsPackageForeignById(_userConnection, package.Item1))
			{
				throw new ImportException(
					string.Format((string)new LocalizableString(ResourceManagerName, "PackageReferenceAssemblyImporter.Error.IsForeign"),
					fileName, package.Item2));
			}
		}

		/// <summary>
		/// Проверяет наличие ссылки на сборку в пакете.
		/// </summary>
		/// <param name="packageId">Идентификатор пакета.</param>
		/// <param name="assemblyName">Имя сборки.</param>
		private void CheckIsPackageAssemblyNameUnique(Guid packageId, string assemblyName)
		{
			// Uniqueness is per package and keyed on the name passed in, which is the file name,
			// not the assembly full name.
			if(((Select)new Select(_userConnection).Column(Func.Count(Column.Asterisk()))
				.From("SysPackageReferenceAssembly")
					.Where("Name").IsEqual(Column.Parameter(assemblyName)).And("SysPackageId").IsEqual(Column.Parameter(packageId)))
				.ExecuteScalar<int>() > 0)
			{
				throw new ArgumentException(
					string.Format((string)new LocalizableString(ResourceManagerName, "PackageReferenceAssemblyImporter.Error.PackageAssemblyAlreadyExist"),
					assemblyName));
			}
		}

		#endregion

		/// <summary>
		/// Импорт сборки в пакет.
		/// </summary>
		/// <param name="packageUId">Уникальный идентификатор пакета.</param>
		/// <param name="fileName">Имя файла.</param>
		/// <param name="assemblyData">Данные сборки.</param>
		public void ImportReferenceAssembly(Guid packageUId, string fileName, byte[] assemblyData)
		{
			ValidateUtilities.CheckArgumentEmpty(packageUId, nameof(packageUId));
			ValidateUtilities.CheckArgumentNullOrEmpty(fileName, nameof(fileName));
			ValidateUtilities.CheckArgumentNullOrEmpty(assemblyData, nameof(assemblyData));
			try
			{
				// The metadata is read before any database check, so invalid bytes fail with
				// BadImageFormatException before a package lookup.
				string fullName = _metadataLoader.GetAssemblyFullName(assemblyData);
				(Guid, string) package = GetPackage(packageUId);
				CheckIsPackageForeign(fileName, package);
				CheckIsPackageAssemblyNameUnique(package.Item1, fileName);
				var packageAssembly = new SysPackageReferenceAssembly(_userConnection);
				// Defaults are applied first so that the explicit values set below override them.
				packageAssembly.SetDefColumnValues();
				packageAssembly.UId = Guid.NewGuid();
				packageAssembly.Name = fileName;
				packageAssembly.FullName = fullName;
				packageAssembly.SysPackageId = package.Item1;
				packageAssembly.SetBytesValue("Data", assemblyData);
				packageAssembly.IsChanged = true;
				// The record is saved as changed and locked, and marked as a .NET Standard
				// assembly.
				packageAssembly.IsLocked = true;
				packageAssembly.IsNetStandard = true;
				packageAssembly.Save(true, true);
			}
			catch(BadImageFormatException)
			{
				// An unreadable image is reported as an ArgumentException naming the file. Other
				// exceptions pass through unchanged.
				throw new ArgumentException(
					string.Format((string)new LocalizableString(ResourceManagerName, "PackageReferenceAssemblyImporter.Error.PackageAssemblyIsNotValid"),
						fileName));
			}
		}

	}
	
}
