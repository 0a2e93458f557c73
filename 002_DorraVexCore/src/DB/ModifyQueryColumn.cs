namespace DorraVex.Core.DB
{
	using System;

	#region Class: ModifyQueryColumn

	/// <summary>
	/// Колонка изменяемого источника запроса.
	/// </summary>
	public class ModifyQueryColumn : ICloneable
	{

		#region Fields: Private

		private string _sourceColumnAlias;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создаёт колонку изменяемого источника.
		/// </summary>
		/// <param name="sourceColumnAlias">Имя колонки.</param>
		public ModifyQueryColumn(string sourceColumnAlias) {
			SourceColumnAlias = sourceColumnAlias;
		}

		/// <summary>
		/// Создаёт копию колонки.
		/// </summary>
		/// <param name="source">Исходная колонка.</param>
		public ModifyQueryColumn(ModifyQueryColumn source) : this(source.SourceColumnAlias) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Имя колонки. Проверяется на внедрение SQL, так как попадает в текст запроса.
		/// </summary>
		public string SourceColumnAlias {
			get { return _sourceColumnAlias; }
			set {
				SqlQuerySecurity.SqlQuerySecurity.CheckSqlInjection(value);
				_sourceColumnAlias = value;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Создаёт копию колонки.
		/// </summary>
		/// <returns>Копия колонки.</returns>
		public object Clone() {
			return new ModifyQueryColumn(this);
		}

		#endregion

	}

	#endregion

}
