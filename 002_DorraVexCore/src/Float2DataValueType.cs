/*
 * Float variant that keeps the inherited Precision of 2. It differs from FloatDataValueType only
 * in UId, Name, caption and its General usage type.
 */
using System;
using DorraVex.Common;

namespace DorraVex.Core
{
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.General)]
	public class Float2DataValueType : FloatDataValueType {
		#region Constructors : Public

		public Float2DataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			UId = new Guid("{5CC8060D-6D10-4773-89FC-8C12D6F659A6}");
			Name = "Float2";
			Caption.SetResourceInfo("DorraVex.Core", "Float2DataValueType.Caption", true);
		}

		#endregion
	}
}
