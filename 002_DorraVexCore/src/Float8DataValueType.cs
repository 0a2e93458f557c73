namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Entities;

	#region Class: Float8DataValueType

	/// <summary>
	/// Type of the data "Float8".
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.Advanced)]
	public class Float8DataValueType : FloatDataValueType
	{

		#region Constructors: Public

		/// <summary>
		/// Initializes new instance of <see cref="Float8DataValueType"/> class.
		/// </summary>
		/// <param name="dataValueTypeManager">Data type manager.</param>
		public Float8DataValueType(DataValueTypeManager dataValueTypeManager): base(dataValueTypeManager) {
			// UId is the stable identity of this type and must not change. Size 24 with Precision
			// 8 keeps eight fractional digits, four more than Float4.
			UId = new Guid("{A4AAF398-3531-4A0D-9D75-A587F5B5B59E}");
			Name = "Float8";
			Caption.SetResourceInfo("DorraVex.Core", "Float8DataValueType.Caption");
			Size = 24;
			Precision = 8;
		}

		#endregion

	}

	#endregion

}
