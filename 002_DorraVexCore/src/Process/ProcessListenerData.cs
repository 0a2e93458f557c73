namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Factories;

	/// <summary>
	/// Данные процесса, используемые в случаях когда процесс загружен в том числе для listener-ных данных.
	/// </summary>
	internal class ProcessListenerData
	{

		#region Properties: Public

		/// <summary>
		/// Идентификатор схемы записи процесса.
		/// </summary>
		public Guid EntitySchemaUId { get; set; }

		/// <summary>
		/// Идентификатор записи процесса.
		/// </summary>
		public Guid RecordId { get; set; }

		/// <summary>
		/// Идентификатор элемента процесса.
		/// </summary>
		public Guid ProcessElementUId { get; set; }

		/// <summary>
		/// Тип события.
		/// </summary>
		public EntityChangeType RecordChangeType { get; set; }

		/// <summary>
		/// Данные о слушаемых условиях.
		/// </summary>
		public string ConditionData { get; set; }

		/// <summary>
		/// Список колонок, с которыми связан процесс.
		/// Данные из слушателя.
		/// </summary>
		public string ChangedColumns { get; set; }

		/// <summary>
		/// Идентификатор пользователя.
		/// </summary>
		public Guid UserId { get; set; }

		#endregion

		#region Methods : Public

		/// <summary>
		/// Each field goes on its own line; ChangedColumns comes last with no trailing newline.
		/// </summary>
		public override string ToString() {
			return string.Format("ProcessElementId: {0}{1}", ProcessElementUId, Environment.NewLine)
				+ string.Format("EntitySchemaUId: {0}{1}", EntitySchemaUId, Environment.NewLine)
				+ string.Format("RecordId: {0}{1}", RecordId, Environment.NewLine)
				+ string.Format("RecordChangeType: {0}{1}", RecordChangeType, Environment.NewLine)
				+ string.Format("UserId: {0}{1}", UserId, Environment.NewLine)
				+ "ConditionData: " + ConditionData + Environment.NewLine
				+ "ChangedColumns: " + ChangedColumns;
		}

		#endregion

	}
}
