/*
 * Copies lookup column entities from the entity argument onto source.
 */
using System.Linq;
using DorraVex.Common;

namespace DorraVex.Core.Entities.Extensions
{
	
	public static class EntityExtensions
	{
		public static void CopyEntityLookupProperties(this Entity source, Entity entity)
		{
			var lookupColumns = source.Schema.Columns.Where(column => column.IsLookupType);
			foreach (var lookupColumn in lookupColumns)
			{
				// The setting chooses where the lookup entity is read from; a null result is
				// skipped, leaving any existing entry in source.
				var lookupEntity = GlobalAppSettings.ReregisterODataServiceWhenEdmModelChanged
					? entity.LookupColumnEntities.GetEntity(lookupColumn.Name)
					: entity.GetPropertyValue(lookupColumn.Name) as Entity;
				if (lookupEntity != default) {
					source.LookupColumnEntities[lookupColumn.Name] = lookupEntity;
				}
			}
		}
	}
}
