namespace DorraVex.Core.DB
{
	using System.Text;

	#region Interface: ISqlGenerating

	/// <summary>
	/// Объект, строящий текст SQL.
	/// </summary>
	public interface ISqlGenerating
	{

		/// <summary>
		/// Возвращает текст SQL.
		/// </summary>
		/// <returns>Текст SQL.</returns>
		string GetSqlText();

		/// <summary>
		/// Строит текст SQL.
		/// </summary>
		/// <param name="sb">Построитель текста.</param>
		void BuildSqlText(StringBuilder sb);

	}

	#endregion

}
