namespace DorraVex.Core.DB
{
	using System;
	using System.Collections.Generic;
	using System.Data.Common;
	using System.Diagnostics;

	#region Class: LoggingDataReaderEventArgs

	/// <summary>
	/// Данные события объекта чтения данных с журналированием.
	/// </summary>
	internal class LoggingDataReaderEventArgs : EventArgs
	{

		#region Constructors: Public

		/// <summary>
		/// Создаёт данные события.
		/// </summary>
		/// <param name="dbCommand">Команда, открывшая объект чтения.</param>
		/// <param name="rowsAffected">Количество прочитанных строк каждого набора результатов.</param>
		/// <param name="stackTrace">Стек вызовов при создании объекта чтения.</param>
		/// <param name="createdInThread">Поток, в котором создан объект чтения.</param>
		/// <param name="message">Сообщение.</param>
		public LoggingDataReaderEventArgs(DbCommand dbCommand, List<int> rowsAffected, StackTrace stackTrace,
				int createdInThread, string message) {
			DbCommand = dbCommand;
			RowsAffected = rowsAffected;
			StackTrace = stackTrace;
			CreatedInThread = createdInThread;
			Message = message;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Команда, открывшая объект чтения.
		/// </summary>
		public DbCommand DbCommand { get; }

		/// <summary>
		/// Параметры команды.
		/// </summary>
		public DbParameterCollection Parameters => DbCommand?.Parameters;

		/// <summary>
		/// Количество прочитанных строк каждого набора результатов.
		/// </summary>
		public List<int> RowsAffected { get; }

		/// <summary>
		/// Стек вызовов при создании объекта чтения.
		/// </summary>
		public StackTrace StackTrace { get; }

		/// <summary>
		/// Поток, в котором создан объект чтения.
		/// </summary>
		public int CreatedInThread { get; }

		/// <summary>
		/// Сообщение.
		/// </summary>
		public string Message { get; }

		#endregion

	}

	#endregion

}
