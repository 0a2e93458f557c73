namespace DorraVex.Core.Packages
{
	using System.Collections.Generic;

	public interface IPackageResourceProvider
	{
		#region Methods: Public

		/// <summary>
		/// Outer key and inner key group the resource bytes; the inner dictionary holds the raw
		/// content.
		/// </summary>
		IDictionary<string, IDictionary<string, byte[]>> GetPackageResources(Package package);

		/// <summary>
		/// Возвращает множество ресурсов пакета ядра.
		/// </summary>
		/// <param name="package">Дескриптор пакета.</param>
		/// <returns>Множество ресурсов пакета ядра.</returns>
		IDictionary<string, IDictionary<string, byte[]>> GetCoreResources(Package package);

		/// <summary>
		/// The schema resource is found by package, schema, culture and manager name.
		/// </summary>
		byte[] GetSchemaResource(string packageName, string schemaName, string cultureName, string managerName);

		/// <summary>
		/// Возвращает ресурс, определяемый с помощью заданного имени менеджера, имени культуры и дескриптора пакета ядра.
		/// Для получения ресурсов схем используется 
		/// <see cref="GetSchemaResource(string, string, string, string)"/>.
		/// </summary>
		/// <param name="package">Дескриптор пакета.</param>
		/// <param name="managerName">Имя менеджера.</param>
		/// <param name="cultureName">Имя культуры.</param>
		byte[] GetCoreResource(Package package, string managerName, string cultureName);

		#endregion
	}
}
