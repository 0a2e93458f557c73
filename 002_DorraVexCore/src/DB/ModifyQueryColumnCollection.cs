namespace DorraVex.Core.DB
{
	using System;
	using System.Collections.ObjectModel;

	#region Class: ModifyQueryColumnCollection

	/// <summary>
	/// Коллекция колонок изменяемого источника запроса.
	/// </summary>
	public class ModifyQueryColumnCollection : Collection<ModifyQueryColumn>, ICloneable
	{

		#region Constructors: Public

		/// <summary>
		/// Создаёт пустую коллекцию колонок.
		/// </summary>
		public ModifyQueryColumnCollection() {
		}

		/// <summary>
		/// Создаёт копию коллекции колонок.
		/// </summary>
		/// <param name="source">Исходная коллекция.</param>
		public ModifyQueryColumnCollection(ModifyQueryColumnCollection source) {
			foreach (ModifyQueryColumn column in source) {
				Add(new ModifyQueryColumn(column));
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Добавляет колонку по имени.
		/// </summary>
		/// <param name="sourceColumnAlias">Имя колонки.</param>
		/// <returns>Добавленная колонка.</returns>
		public ModifyQueryColumn Add(string sourceColumnAlias) {
			var column = new ModifyQueryColumn(sourceColumnAlias);
			Add(column);
			return column;
		}

		/// <summary>
		/// Создаёт копию коллекции.
		/// </summary>
		/// <returns>Копия коллекции.</returns>
		public object Clone() {
			return new ModifyQueryColumnCollection(this);
		}

		#endregion

	}

	#endregion

}
