using System;
using System.Collections.Generic;

namespace DorraVex.Core.Process
{

	/// <summary>
	/// Параметры для чтения схемы.
	/// </summary>
	internal class ParametersReaderOptions
	{
		/// <summary>
		/// Гуид элемента схемы.
		/// </summary>
		public Guid SchemaElementUId { get; set; }

		/// <summary>
		/// Параметры.
		/// </summary>
		public IEnumerable<ProcessSchemaParameter> Parameters { get; set; }

		/// <summary>
		/// Провайдер параметров процесса.
		/// </summary>
		public IInternalProcessParameterValueProvider ValueProvider { get; set; }

		/// <summary>
		/// Хранилище параметров процесса.
		/// </summary>
		public IProcessInstanceParameterStore ParameterStore { get; set; }

		/// <summary>
		/// Флаг, показывающий, что чтение параметров происходит в ходе повторного выполнения схемы.
		/// </summary>
		public bool IsReExecution { get; set; }

		/// <summary>
		/// GUID параметра с идентификатором пользователя.
		/// </summary>
		public Guid? PerformerParameterUId { get; set; }

		/// <summary>
		/// Идентификатор выполнения задачи пользоватем.
		/// </summary>
		public Guid? PerformerId { get; set; }
	}
}
