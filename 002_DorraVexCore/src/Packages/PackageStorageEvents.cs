namespace DorraVex.Core.Packages
{
	using System;
	
	/// <summary>
	/// Предоставляет данные для события <see cref="PackageStorage.PackageSaving"/>.
	/// </summary>
	public class PackageStoragePackageSavingEventArgs : EventArgs
	{

		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="PackageStoragePackageSavingEventArgs"/>.
		/// </summary>
		/// <param name="package">Сохраняемый пакет.</param>
		public PackageStoragePackageSavingEventArgs(Package package) {
			// Carries the package being saved; the value is fixed at construction.
			Package = package;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Возвращает сохраняемый пакет.
		/// </summary>
		public Package Package {
			get;
		}

		#endregion

	}

	/// <summary>
	/// Предоставляет данные для события <see cref="PackageStorage.SchemaSaving"/>.
	/// </summary>
	public class PackageStorageSchemaSavingEventArgs : EventArgs
	{

		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="PackageStorageSchemaSavingEventArgs"/>.
		/// </summary>
		/// <param name="package">Пакет, содержащий сохраняемую схему.</param>
		/// <param name="schema">Сохраняемая схема.</param>
		public PackageStorageSchemaSavingEventArgs(Package package, SchemaDescriptor schema) {
			// Both values are fixed at construction and read-only afterwards.
			Package = package;
			Schema = schema;
		}

		#endregion

		#region Properties: Public
		
		/// <summary>
		/// Возвращает сохраняемый пакет.
		/// </summary>
		public Package Package {
			get;
		}

		/// <summary>
		/// Возвращает сохраняемую схему.
		/// </summary>
		public SchemaDescriptor Schema {
			get;
		}
		
		#endregion

	}

	/// <summary>
	/// Предоставляет данные для события <see cref="PackageStorage.PackageResourceSaving"/>.
	/// </summary>
	public class PackageStorageResourceSavingEventArgs : EventArgs
	{

		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="PackageStorageResourceSavingEventArgs"/>.
		/// </summary>
		/// <param name="package">Сохраняемый пакет.</param>
		public PackageStorageResourceSavingEventArgs(Package package) {
			// Carries only the package whose resources are being saved.
			Package = package;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Возвращает сохраняемый пакет.
		/// </summary>
		public Package Package {
			get;
		}

		#endregion

	}
	
	/// <summary>
	/// Предоставляет данные для события <see cref="PackageStorage.AssemblySaved"/>.
	/// </summary>
	public class PackageStorageAssemblySavedEventArgs : EventArgs
	{

		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="PackageStorageAssemblySavedEventArgs"/>.
		/// </summary>
		/// <param name="package">Пакет, содержащий сохраненную сущность.</param>
		/// <param name="assembly">Сохранненное расширение.</param>
		public PackageStorageAssemblySavedEventArgs(Package package, AssemblyDescriptor assembly) {
			// Raised after the assembly is saved, so handlers see the stored state.
			Package = package;
			Assembly = assembly;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Возвращает пакет, содержащий сохраненную сущность.
		/// </summary>
		public Package Package {
			get;
		}

		/// <summary>
		/// Возвращает сохраненное расширение.
		/// </summary>
		public AssemblyDescriptor Assembly {
			get;
		}

		#endregion

	}

	/// <summary>
	/// Предоставляет данные для события <see cref="PackageStorage.AssemblySaving"/>.
	/// </summary>
	public class PackageStorageAssemblySavingEventArgs : EventArgs
	{

		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="PackageStorageAssemblySavingEventArgs"/>.
		/// </summary>
		/// <param name="package">Пакет, содержащий сохраняемую сущность.</param>
		/// <param name="assembly">Сохраняемое расширение.</param>
		public PackageStorageAssemblySavingEventArgs(Package package, AssemblyDescriptor assembly) {
			// Raised before the assembly is saved, so handlers run ahead of the write.
			Package = package;
			Assembly = assembly;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Возвращает пакет, содержащий сохраняемую сущность.
		/// </summary>
		public Package Package {
			get;
		}

		/// <summary>
		/// Возвращает сохраняемое расширение.
		/// </summary>
		public AssemblyDescriptor Assembly {
			get;
		}

		#endregion

	}

	/// <summary>
	/// Предоставляет данные для событий <see cref="PackageStorage.SqlScriptSaving"/> и
	/// <see cref="PackageStorage.SqlScriptSaved"/>.
	/// </summary>
	public class PackageSqlScriptSavingEventArgs : EventArgs
	{

		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="PackageSqlScriptSavingEventArgs"/>.
		/// </summary>
		/// <param name="package">Пакет, содержащий <see cref="PackagePropertyNames.Scripts"/>.</param>
		/// <param name="sqlScript">Схема скрипта.</param>
		public PackageSqlScriptSavingEventArgs(Package package, SqlScriptDescriptor sqlScript) {
			// Same shape as the saved variant; both carry the package and the script descriptor.
			Package = package;
			SqlScript = sqlScript;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Возвращает пакет, содержащий <see cref="PackagePropertyNames.Scripts"/>.
		/// </summary>
		public Package Package {
			get;
		}

		/// <summary>
		/// Возвращает схему SQL-скрипта.
		/// </summary>
		public SqlScriptDescriptor SqlScript {
			get;
		}

		#endregion

	}

	/// <summary>
	/// Предоставляет данные для событий <see cref="PackageStorage.SqlScriptSaved"/> и
	/// <see cref="PackageStorage.SqlScriptSaving"/>.
	/// </summary>
	public class PackageSqlScriptSavedEventArgs : EventArgs
	{

		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="PackageSqlScriptSavedEventArgs"/>.
		/// </summary>
		/// <param name="package">Пакет, содержащий <see cref="PackagePropertyNames.Scripts"/>.</param>
		/// <param name="sqlScript">Схема скрипта.</param>
		public PackageSqlScriptSavedEventArgs(Package package, SqlScriptDescriptor sqlScript) {
			// Same shape as the saving variant; both carry the package and the script descriptor.
			Package = package;
			SqlScript = sqlScript;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Возвращает пакет, содержащий <see cref="PackagePropertyNames.Scripts"/>.
		/// </summary>
		public Package Package {
			get;
		}

		/// <summary>
		/// Возвращает схему SQL-скрипта.
		/// </summary>
		public SqlScriptDescriptor SqlScript {
			get;
		}

		#endregion

	}

	/// <summary>
	/// Предоставляет данные для события <see cref="PackageStorage.PackageDataSaved"/>.
	/// </summary>
	public class PackageSchemaDataSavedEventArgs : EventArgs
	{

		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="PackageSchemaDataSavedEventArgs"/>.
		/// </summary>
		/// <param name="package">Пакет, содержащий <see cref="PackagePropertyNames.PackageData"/>.</param>
		/// <param name="schemaData">Схема данных пакета.</param>
		public PackageSchemaDataSavedEventArgs(Package package, PackageSchemaDataDescriptor schemaData) {
			// Raised after package data is saved, carrying the package and its data descriptor.
			Package = package;
			SchemaData = schemaData;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Возвращает пакет, содержащий <see cref="PackagePropertyNames.PackageData"/>.
		/// </summary>
		public Package Package {
			get;
		}

		/// <summary>
		/// Возвращает схему данных пакета.
		/// </summary>
		public PackageSchemaDataDescriptor SchemaData {
			get;
		}

		#endregion

	}

	/// <summary>
	/// Предоставляет данные для события <see cref="PackageStorage.PackageDataSaving"/>.
	/// </summary>
	public class PackageSchemaDataSavingEventArgs : EventArgs
	{

		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="PackageSchemaDataSavingEventArgs"/>.
		/// </summary>
		/// <param name="package">Пакет, содержащий <see cref="PackagePropertyNames.PackageData"/>.</param>
		/// <param name="schemaData">Схема данных пакета.</param>
		public PackageSchemaDataSavingEventArgs(Package package, PackageSchemaDataDescriptor schemaData) {
			// Raised before package data is saved, carrying the package and its data descriptor.
			Package = package;
			SchemaData = schemaData;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Возвращает пакет, содержащий <see cref="PackagePropertyNames.PackageData"/>.
		/// </summary>
		public Package Package {
			get;
		}

		/// <summary>
		/// Возвращает схему данных пакета.
		/// </summary>
		public PackageSchemaDataDescriptor SchemaData {
			get;
		}

		#endregion

	}

	/// <summary>
	/// Предоставляет данные для события <see cref="PackageStorage.FileContentSaved"/>.
	/// </summary>
	internal class FileContentSavedEventArgs : EventArgs
	{

		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="FileContentSavedEventArgs"/>.
		/// </summary>
		/// <param name="fileContent">Файл сущности.</param>
		public FileContentSavedEventArgs(FileContentDescriptor fileContent) {
			// Internal, so only code in this assembly raises or handles it.
			FileContent = fileContent;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Возвращает файл сущности.
		/// </summary>
		public FileContentDescriptor FileContent {
			get;
		}

		#endregion

	}

	/// <summary>
	/// Предоставляет данные для события <see cref="PackageStorage.ItemOperationError"/>.
	/// </summary>
	public class ItemOperationErrorEventArgs : EventArgs
	{

		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ItemOperationErrorEventArgs"/>.
		/// </summary>
		/// <param name="descriptor">Дескриптор сущности, с которой была ошибка.</param>
		/// <param name="exception">Исключение, возникшее при работе с сущностью.</param>
		public ItemOperationErrorEventArgs(Descriptor descriptor, Exception exception) {
			// Carries the failing item and its exception; neither is checked for null here.
			Descriptor = descriptor;
			Exception = exception;
		}

		#endregion

		#region Properties: Public
		
		/// <summary>
		/// Возвращает дескриптор сущности, с которой была ошибка.
		/// </summary>
		public Descriptor Descriptor {
			get;
		}

		/// <summary>
		/// Возвращает исключение, возникшее при работе с сущностью.
		/// </summary>
		public Exception Exception {
			get;
		}

		#endregion

	}

}
