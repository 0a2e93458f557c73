/*
 * Float variant with three fractional digits. Precision 3 makes the display mask end in three
 * zeros, and values load with that precision.
 */
using System;

namespace DorraVex.Core
{
	using DorraVex.Common;

	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.Advanced)]
	public class Float3DataValueType : FloatDataValueType {

		public Float3DataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			UId = new Guid("{3F62414E-6C25-4182-BCEF-A73C9E396F31}");
			Name = "Float3";
			Caption.SetResourceInfo("DorraVex.Core", "Float3DataValueType.Caption", true);
			Precision = 3;
		}
	}
}
