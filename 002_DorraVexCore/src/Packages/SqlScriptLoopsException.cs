namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;

	/// <summary>
	/// Описывает исключение, связанное с наличием циклических зависимостей в Sql скриптах.
	/// </summary>
	public class SqlScriptLoopsException : InvalidOperationException
	{
		#region Constants: Private

		private const string InheritanceString = "--->";

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="SqlScriptLoopsException"/>.
		/// </summary>
		/// <param name="sqlScriptsLoop">Коллекция дискрипторов ошибочных скриптов.</param>
		public SqlScriptLoopsException(IEnumerable<SqlScriptDescriptor> sqlScriptsLoop) {
			SqlScriptsLoop = sqlScriptsLoop;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Текст ошибки.
		/// </summary>
		public override string Message => string.Format(new LocalizableString(
			"DorraVex.Core", "SqlScriptUtilities.Message.SqlScriptListHasLoops"),
			StringUtilities.ConcatIfNotEmpty(
					SqlScriptsLoop.Select(sqlScript => sqlScript.Name),
					InheritanceString
					) + InheritanceString
				+ SqlScriptsLoop.First().Name);

		/// <summary>
		/// Коллекция дискрипторов ошибочных скриптов.
		/// </summary>
		public IEnumerable<SqlScriptDescriptor> SqlScriptsLoop { get; private set; }

		#endregion

	}
}
