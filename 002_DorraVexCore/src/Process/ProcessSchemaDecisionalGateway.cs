namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;

	#region Class: ProcessSchemaDecisionalGateway

	/// <summary>
	/// Base schema of the gateways that choose the outgoing flows by conditions or by a user decision.
	/// </summary>
	[DesignModeProperty(Name = "IsDecisionRequired", UsageType = DesignModeUsageType.None,
		MetaPropertyName = IsDecisionRequiredPropertyName)]
	[DesignModeProperty(Name = "BranchingMode", UsageType = DesignModeUsageType.None,
		MetaPropertyName = BranchingModePropertyName)]
	[DesignModeProperty(Name = "DecisionMode", UsageType = DesignModeUsageType.None,
		MetaPropertyName = DecisionModePropertyName)]
	public class ProcessSchemaDecisionalGateway : ProcessSchemaGateway
	{

		#region Constants: Private

		private const string IsDecisionRequiredPropertyName = "GN1";
		private const string BranchingModePropertyName = "GN2";
		private const string DecisionModePropertyName = "GN3";

		#endregion

		#region Fields: Private

		private LocalizableString _question;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaDecisionalGateway() {
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaDecisionalGateway(ProcessSchemaDecisionalGateway source) : base(source) {
			Question = new LocalizableString(source.Question);
			IsDecisionRequired = source.IsDecisionRequired;
			BranchingMode = source.BranchingMode;
			DecisionMode = source.DecisionMode;
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaDecisionalGateway(ProcessSchema processSchema) : base(processSchema) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the default outgoing flow.
		/// </summary>
		public Guid DefaultUId { get; set; }

		/// <summary>
		/// Question of the user decision.
		/// </summary>
		public LocalizableString Question {
			get => _question ??= new LocalizableString();
			set => _question = LocalizableString.Merge(_question, value);
		}

		/// <summary>
		/// Indicates whether the user has to choose one of the decisions.
		/// </summary>
		public bool IsDecisionRequired { get; set; }

		/// <summary>
		/// Branching mode of the gateway.
		/// </summary>
		public GatewayBranchingMode BranchingMode { get; set; }

		/// <summary>
		/// Selection mode of the user decisions.
		/// </summary>
		public GetewayDecisionSelectionMode DecisionMode { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Applies value to metadata property.
		/// </summary>
		/// <param name="reader">Data reader.</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case IsDecisionRequiredPropertyName:
					IsDecisionRequired = reader.GetBoolValue();
					break;
				case BranchingModePropertyName:
					BranchingMode = reader.GetEnumValue<GatewayBranchingMode>();
					break;
				case DecisionModePropertyName:
					DecisionMode = reader.GetEnumValue<GetewayDecisionSelectionMode>();
					break;
			}
		}

		#endregion

		#region Methods: Internal

		/// <inheritdoc />
		protected internal override void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName,
				string resourceGroupName) {
			base.InitializeLocalizableValues(storage, resourceManagerName, resourceGroupName);
			Question.SetResourceInfo(storage, resourceManagerName, resourceGroupName + ".Question", false);
		}

		/// <inheritdoc />
		protected internal override void GetLocalizableValues(ICollection<LocalizableValue> values, bool includeInherited) {
			base.GetLocalizableValues(values, includeInherited);
			values.Add(Question);
		}

		/// <inheritdoc />
		protected internal override void LoadLocalizableValues() {
			base.LoadLocalizableValues();
			Question.LoadCultureValues();
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Writes metadata to the data record.
		/// </summary>
		/// <param name="writer">Data writer.</param>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(IsDecisionRequiredPropertyName, IsDecisionRequired, false);
			writer.WriteValue(BranchingModePropertyName, BranchingMode, GatewayBranchingMode.Auto);
			writer.WriteValue(DecisionModePropertyName, DecisionMode, GetewayDecisionSelectionMode.Single);
		}

		/// <inheritdoc />
		public override object Clone() {
			return new ProcessSchemaDecisionalGateway(this);
		}

		#endregion

	}

	#endregion

}
