namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Entities;

	#region Class: ImageDataValueType

	/// <summary>
	/// Тип данных "Изображение".
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.General)]
	public class ImageDataValueType : BinaryDataValueType {

		#region Constructors: Public

		/// <summary>
		/// Создает экземпляр класса <see cref="ImageDataValueType"/>.
		/// </summary>
		/// <param name="dataValueTypeManager">Менеджер типов данных.</param>
		public ImageDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			// Images use binary storage, with an empty control name and the image editor.
			UId = new Guid("{FA6E6E49-B996-475e-A77E-73904E4C5A88}");
			Name = "Image";
			Caption.SetResourceInfo("DorraVex.Core", "ImageDataValueType.Caption");
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Метод, созающий объект редактора типа данных.
		/// </summary>
		/// <returns>Экземпляр класса<see cref="DataValueTypeEditor"/>.</returns>
		protected override DataValueTypeEditor CreateDataValueTypeEditor() {
			// The editor control name is empty on purpose. Only the client image editor is given.
			return new DataValueTypeEditor(string.Empty, "controlimageedit");
		}
		
		#endregion
		
	}

	#endregion
}
