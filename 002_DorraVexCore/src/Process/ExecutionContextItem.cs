using System.ComponentModel;
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	[DesignModeProperty(Name = "Body", DefValue = "",
		UsageType = DesignModeUsageType.General,
		Editor = "xtype=memoedit;height=440;margin=1;isScriptEditor=true;")]
	[DesignModeProperty(Name = "IsPerformer", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "IsValueSerializable", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "Group", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "DataValueType", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "ReferenceSchemaUId", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "Direction", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "IsResult", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "IsRequired", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "SourceValue", UsageType = DesignModeUsageType.None)]
	public class ExecutionContextItem : ProcessSchemaParameter
	{
		/// <summary>
		/// Creates instance of item.
		/// </summary>
		public ExecutionContextItem() {}

		/// <summary>
		/// Creates instance of item.
		/// </summary>
		/// <param name="dataValueType">Data value type.</param>
		public ExecutionContextItem(DataValueType dataValueType) : base(dataValueType) {}

		/// <summary>
		/// Creates instance of item.
		/// </summary>
		/// <param name="processSchema">Parent process schema.</param>
		public ExecutionContextItem(ProcessSchema processSchema) : base(processSchema) {}
		
		/// <summary>
		/// Creates instance of item.
		/// </summary>
		/// <param name="source">Source item.</param>
		public ExecutionContextItem(ProcessSchemaParameter source) : base(source) {}

		/// <summary>
		/// Gets or sets the body of execution context item.
		/// </summary>
		public virtual string Body {
			get {
				// Body is stored in SourceValue, so changing one changes the other.
				return SourceValue.Value;
			}
			set {
				SourceValue.Value = value;
				// A non-empty body marks the value as a script; an empty or null body makes it a
				// constant.
				SourceValue.Source = string.IsNullOrEmpty(value) ?
					ProcessSchemaParameterValueSource.ConstValue : ProcessSchemaParameterValueSource.Script;
			}
		}
	}
}
