namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core;

	/// <summary>
	/// Тип данных "Справочник с изображением".
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.General)]
	public class ImageLookupDataValueType : LookupDataValueType {

		#region Constructors: Public

		/// <summary>
		/// Создает экземпляр класса <see cref="ImageLookupDataValueType"/>.
		/// </summary>
		/// <param name="dataValueTypeManager">Менеджер типов данных.</param>
		public ImageLookupDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			// This type is a lookup, so it keeps the GUID storage and display behaviour of
			// LookupDataValueType.
			UId = new Guid("{B039FEB0-EE7C-4884-8AA6-D6D45D84316F}");
			Name = "ImageLookup";
			Caption.SetResourceInfo("DorraVex.Core", "ImageLookupDataValueType.Caption");
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Возвращает тип элемента управления пользовательского интерфейса.
		/// </summary>
		public override string ClientDataValueType {
			get {
				return "DorraVex.DataValueType.IMAGELOOKUP";
			}
		}
	
		#endregion
		
		#region Methods: Protected

		/// <summary>
		/// Метод, созающий объект редактора типа данных.
		/// </summary>
		/// <returns>Экземпляр класса<see cref="DataValueTypeEditor"/>.</returns>
		protected override DataValueTypeEditor CreateDataValueTypeEditor() {
			// Like images, this editor has no control name and uses the client image editor.
			return new DataValueTypeEditor(string.Empty, "controlimageedit");
		}
		
		#endregion
		
	}

}
