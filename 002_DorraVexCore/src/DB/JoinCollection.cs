namespace DorraVex.Core.DB
{
	using System;
	using System.Collections.ObjectModel;

	#region Class: JoinCollection

	/// <summary>
	/// Коллекция соединений запроса.
	/// </summary>
	public class JoinCollection : Collection<Join>, ICloneable
	{

		#region Constructors: Public

		/// <summary>
		/// Создаёт пустую коллекцию соединений.
		/// </summary>
		public JoinCollection() {
		}

		/// <summary>
		/// Создаёт копию коллекции соединений.
		/// </summary>
		/// <param name="source">Исходная коллекция.</param>
		public JoinCollection(JoinCollection source) {
			foreach (Join join in source) {
				Add(new Join(join));
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Ищет соединение по псевдониму источника.
		/// </summary>
		/// <param name="alias">Псевдоним источника.</param>
		/// <returns>Соединение или null, если оно не найдено.</returns>
		public Join FindByAlias(string alias) {
			foreach (Join join in this) {
				if (join.SourceExpression != null && string.Equals(join.SourceExpression.Alias, alias)) {
					return join;
				}
			}
			return null;
		}

		/// <summary>
		/// Проверяет, есть ли соединение, источник которого доступен в запросе под этим именем:
		/// по псевдониму или, если псевдонима нет, по имени схемы.
		/// </summary>
		/// <param name="name">Имя источника.</param>
		/// <returns>True, если соединение есть.</returns>
		public bool Exists(string name) {
			foreach (Join join in this) {
				QuerySourceExpression source = join.SourceExpression;
				if (source == null) {
					continue;
				}
				string sourceName = string.IsNullOrEmpty(source.Alias) ? source.SchemaName : source.Alias;
				if (string.Equals(sourceName, name)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Создаёт копию коллекции.
		/// </summary>
		/// <returns>Копия коллекции.</returns>
		public object Clone() {
			return new JoinCollection(this);
		}

		#endregion

	}

	#endregion

}
