/*
 * Keyed collection that indexes license entities by their Name.
 */
namespace DorraVex.Core
{
	using System.Collections.ObjectModel;
	using DorraVex.Core.Configuration;

	/// <summary>
	/// Коллекция лицензий
	/// </summary>
	/// <typeparam name="TLicEntity">Сущность лицензии</typeparam>
	class LicCollection<TLicEntity> : KeyedCollection<string, TLicEntity>
		where TLicEntity: SysBaseLookup
	{
		protected override string GetKeyForItem(TLicEntity item)
		{
			// Adding a second item with an equal name throws, because keys must be unique.
			return item.Name;
		}
	}
}
