using System;
using System.Collections.Generic;

namespace DorraVex.Core.Process
{

	/// <summary>
	/// Параметры для записи схемы.
	/// </summary>
	internal class ParametersWriterOptions
	{
		internal ParametersWriterOptions() {}

		/// <summary>
		/// Copy constructor; the copy shares references such as the parameter list and store, and
		/// all settable values are copied.
		/// </summary>
		internal ParametersWriterOptions(ParametersWriterOptions options) {
			DataWriterSettings = options.DataWriterSettings;
			SchemaElementUId = options.SchemaElementUId;
			Parameters = options.Parameters;
			DateTimeProvider = options.DateTimeProvider;
			ParameterStore = options.ParameterStore;
			IsReExecution = options.IsReExecution;
			FlowContextId = options.FlowContextId;
		}

		/// <summary>
		/// Настройки записи данных.
		/// </summary>
		internal ProcessParametersDataWriterSettings DataWriterSettings { get; set; }

		/// <summary>
		/// Гуид узла схемы.
		/// </summary>
		internal Guid SchemaElementUId { get; set; }

		/// <summary>
		/// Параметры.
		/// </summary>
		internal IEnumerable<ProcessSchemaParameter> Parameters { get; set; }

		/// <summary>
		/// Провайдер текущей даты.
		/// </summary>
		internal IDateTimeProvider DateTimeProvider { get; set; } = new DateTimeProvider();

		/// <summary>
		/// Хранилище параметров процесса.
		/// </summary>
		internal IProcessInstanceParameterStore ParameterStore { get; set; }

		/// <summary>
		/// Флаг, показывающий, что чтение параметров происходит в ходе повторного выполнения схемы.
		/// </summary>
		internal bool IsReExecution { get; set; }

		/// <summary>
		/// Id контекста процесса, в котором производится обработка действия дизайнера.
		/// </summary>
		internal Guid FlowContextId { get; set; }
	}
}
