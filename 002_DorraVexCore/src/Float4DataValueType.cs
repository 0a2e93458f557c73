/*
 * Defines the Float4 floating-point data type. It overrides nothing from FloatDataValueType and
 * only sets its own identifier, name, caption resource, size and precision.
 */
namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Entities;

	#region Class: Float4DataValueType

	/// <summary>
	/// Тип данных "Float4".
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.Advanced)]
	public class Float4DataValueType : FloatDataValueType
	{

		#region Constructors: Public

		/// <summary>
		/// Создает экземпляр класса <see cref="Float4DataValueType"/>.
		/// </summary>
		/// <param name="dataValueTypeManager">Менеджер типов данных.</param>
		public Float4DataValueType(DataValueTypeManager dataValueTypeManager): base(dataValueTypeManager) {
			UId = new Guid("{FF22E049-4D16-46EE-A529-92D8808932DC}");
			Name = "Float4";
			Caption.SetResourceInfo("DorraVex.Core", "Float4DataValueType.Caption");
			// Size and Precision are set as a pair. Their difference here is 16, the same as in
			// Float8, which uses 24 and 8.
			Size = 20;
			Precision = 4;
		}

		#endregion

	}

	#endregion

}
