namespace DorraVex.Core.Process
{
	using DorraVex.Common;
	using System;

	/// <summary>
	/// Represents a class of a Inclusive Gateway process schema element.
	/// </summary>
	[DesignModeClass(DefNamePrefix = "InclusiveGateway", DefCaptionPrefix = "")]
	[DesignModeProperty(Name = "DefaultUId", UsageType = DesignModeUsageType.None,
		MetaPropertyName = "BW1")]
	public class ProcessSchemaInclusiveGateway : ProcessSchemaDecisionalGateway
	{
		#region Constants

		/// <summary>
		/// Represents a code name of the "DefaultUId" property.
		/// </summary>
		private const string DefaultUIdPropertyName = "BW1";

		/// <summary>
		/// Represents the element image name.
		/// </summary>
		private const string InclusiveGatewayImageName = "inclusivegateway-img-main.png";

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaInclusiveGateway"/> class.
		/// </summary>
		public ProcessSchemaInclusiveGateway()
		{
			Initialize();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaInclusiveGateway"/> class.
		/// </summary>
		/// <param name="source">Source process schema.</param>
		public ProcessSchemaInclusiveGateway(ProcessSchemaInclusiveGateway source)
			: base(source)
		{
			Initialize();
			// DefaultUId is copied after Initialize, so Initialize cannot overwrite it.
			DefaultUId = source.DefaultUId;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaInclusiveGateway"/> class.
		/// </summary>
		/// <param name="processSchema">Source process schema.</param>
		public ProcessSchemaInclusiveGateway(ProcessSchema processSchema)
			: base(processSchema)
		{
			Initialize();
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Called from every constructor, including the copy constructor, so the BPMN name and
		/// manager item are always reset to the inclusive gateway values.
		/// </summary>
		private void Initialize()
		{
			BpmnElementName = "IG";
			ManagerItemUId = ProcessSchemaElementManager.InclusiveGatewayUId;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Applys element process meta data value.
		/// </summary>
		/// <param name="reader">Data reader.</param>
		protected override void ApplyMetaDataValue(DataReader reader)
		{
			base.ApplyMetaDataValue(reader);
			if (reader.CurrentName == DefaultUIdPropertyName)
			{
				DefaultUId = reader.GetGuidValue();
			}
		}

		#endregion

		#region Methods: Internal

		internal override void InitializeProperties()
		{
			base.InitializeProperties();
			ImageName = InclusiveGatewayImageName;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Writes the element meta data with structure.
		/// </summary>
		/// <param name="writer">Data writer.</param>
		public override void WriteMetaData(DataWriter writer)
		{
			base.WriteMetaData(writer);
			// A DefaultUId of Guid.Empty is treated as the default and is not written.
			writer.WriteValue(DefaultUIdPropertyName, DefaultUId, Guid.Empty);
		}

		/// <summary>
		/// Gets a copy of the current element instance.
		/// </summary>
		public override object Clone()
		{
			return new ProcessSchemaInclusiveGateway(this);
		}

		#endregion
	}
}
