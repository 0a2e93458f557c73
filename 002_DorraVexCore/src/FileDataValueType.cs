namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Entities;

	/// <summary>
	/// Тип данных "Файл".
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.Advanced)]
	public class FileDataValueType : BinaryDataValueType
	{

		/// <summary>
		/// Создает экземпляр класса <see cref="FileDataValueType"/>.
		/// </summary>
		/// <param name="dataValueTypeManager">Менеджер типов данных.</param>
		public FileDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			// Files are stored as binary, so null is saved as an empty array, as in
			// BinaryDataValueType.
			UId = new Guid("{BA40CFC5-F554-4c26-8F57-1BB29CF43C4E}");
			Name = "File";
			Caption.SetResourceInfo("DorraVex.Core", "FileDataValueType.Caption");
		}

	}
}
