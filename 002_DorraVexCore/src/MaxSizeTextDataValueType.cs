namespace DorraVex.Core
{

	using System;
	using DorraVex.Common;
	using DorraVex.Core;

	#region Class: MaxSizeTextDataValueType

	/// <summary>
	/// Type of the data "Text (unlimited length)".
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.General)]
	public class MaxSizeTextDataValueType : TextDataValueType
	{
		/// <summary>
		/// Name of data type for max size text.
		/// </summary>
		internal const string MaxsizeTextValueTypeName = "MaxSizeText";

		#region Constructors: Public

		/// <summary>
		/// Initializes new instance of <see cref="MaxSizeTextDataValueType"/> class.
		/// </summary>
		/// <param name="dataValueTypeManager">Data type manager.</param>
		public MaxSizeTextDataValueType(DataValueTypeManager dataValueTypeManager): base(dataValueTypeManager) {
			// Size -1 together with IsMaxSize marks unlimited length. The SQL builder is expected
			// to read that flag rather than a length.
			UId = new Guid("{C0F04627-4620-4bc0-84E5-9419DC8516B1}");
			Name = MaxsizeTextValueTypeName;
			Caption.SetResourceInfo("DorraVex.Core", "MaxSizeTextDataValueType.Caption");
			Size = -1;
			IsMaxSize = true;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Метод, созающий объект редактора типа данных.
		/// </summary>
		/// <returns>Экземпляр класса<see cref="DataValueTypeEditor"/>.</returns>
		protected override DataValueTypeEditor CreateDataValueTypeEditor() {
			// Unlimited text gets a multi-line editor instead of the single-line text editor.
			return new DataValueTypeEditor("MemoEdit", "memoedit");
		}
		
		#endregion

	}

	#endregion

}
