namespace DorraVex.Core.DB.DBStructureCache
{
	using System.Data;

	/// <summary>
	/// Базовый класс для объектов кэша структуры БД.
	/// </summary>
	internal abstract class BaseCacheItem
	{
		#region Properties: Public

		/// <summary>
		/// Имя объекта кэша.
		/// </summary>
		internal abstract string Name { get; }
		
		#endregion

		#region Methods: Public

		/// <summary>
		/// Возвращает dataReader для объекта кэша.
		/// </summary>
		internal abstract IDataReader GetDataReader();
		
		#endregion
	}
}
