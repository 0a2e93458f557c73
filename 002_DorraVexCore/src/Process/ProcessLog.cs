namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Core.Entities;
	using DorraVex.Core;

	/// <summary>
	/// Запись в журнале процесса.
	/// </summary>
	internal class ProcessLog : BaseProcessElementLog
	{

		#region Properties: Public

		/// <summary>
		/// Идентификатор схемы процесса.
		/// </summary>
		public Guid SysSchemaId { get; set; }

		/// <summary>
		/// Идентификатор родительской записи журнала.
		/// </summary>
		public Guid? ParentId { get; set; }

		/// <summary>
		/// Рабочее место.
		/// </summary>
		public Guid SysWorkspaceId { get; set; }

		/// <summary>
		/// Идентификатор пакета.
		/// </summary>
		public Guid PackageUId { get; set; }

		/// <summary>
		/// Имя пакета.
		/// </summary>
		public string PackageName { get; set; }

		/// <summary>
		/// Версия схемы.
		/// </summary>
		public int Version { get; set; }

		/// <summary>
		/// Объект схемы процесса.
		/// </summary>
		public BaseProcessSchema Schema { get; set; }

		#endregion

	}
}
