/*
 * Float variant with one fractional digit. It sets Precision to 1 and reuses FloatDataValueType
 * for validation, loading, display masks and SQL text.
 */
using System;

namespace DorraVex.Core
{
	using DorraVex.Common;

	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.Advanced)]
	public class Float1DataValueType : FloatDataValueType {

		public Float1DataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			UId = new Guid("{07BA84CE-0BF7-44B4-9F2C-7B15032EB98C}");
			Name = DataValueType.Float1TypeName;
			Caption.SetResourceInfo("DorraVex.Core", "Float1DataValueType.Caption", true);
			Precision = 1;
		}
	}
}
