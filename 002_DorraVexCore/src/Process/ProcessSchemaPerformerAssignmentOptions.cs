using DorraVex.Common;
using Newtonsoft.Json.Linq;
using System;

namespace DorraVex.Core.Process {

	#region Class: ProcessSchemaPerformerAssignmentOptions

	/// <summary>
	/// Represents a class containing additional assignment setup options for a UserTask process element.
	/// When the value of the <see cref="AssignmentType"/> property is set to <see cref="AssignmentType.ByParameter"/> or <see cref="AssignmentType.ByRoleParameter"/>, 
	/// the process element is assigned to the specified user identified by the value of the process parameter.
	/// </summary>
	[DesignModeProperty(Name = "PerformerParameterUId",
		MetaPropertyName = PerformerParameterUIdPropertyName,
		UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "RoleParameterUId",
		MetaPropertyName = RoleParameterUIdPropertyName,
		UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "AssignmentType",
		MetaPropertyName = AssignmentTypePropertyName,
		UsageType = DesignModeUsageType.None)]
	public class ProcessSchemaPerformerAssignmentOptions : MetaItem {

		#region Constants: Private

		/// <summary>
		/// These short keys are the names stored in serialized metadata; renaming one stops
		/// existing schemas from loading that value, and ApplyMetaDataValue must switch on the same
		/// constants.
		/// </summary>
		private const string PerformerParameterUIdPropertyName = "JH1";
		private const string RoleParameterUIdPropertyName = "JH2";
		private const string AssignmentTypePropertyName = "JH3";

		#endregion

		#region Constructors: Private

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaPerformerAssignmentOptions"/> class.
		/// </summary>
		/// <param name="source"><see cref="ProcessSchemaPerformerAssignmentOptions"/> instance that its property values are copied to the current instance.</param>
		private ProcessSchemaPerformerAssignmentOptions(ProcessSchemaPerformerAssignmentOptions source) {
			// Guid and enum values are copied by value, so this copy shares no state with the
			// source and Clone needs no further work.
			PerformerParameterUId = source.PerformerParameterUId;
			RoleParameterUId = source.RoleParameterUId;
			AssignmentType = source.AssignmentType;
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaPerformerAssignmentOptions"/> class.
		/// </summary>
		public ProcessSchemaPerformerAssignmentOptions() { }

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets the identifier of the parameter specifying the user assigned to the process element.
		/// Used when the value of the <see cref="AssignmentType"/> property is <see cref="AssignmentType.ByParameter"/>.
		/// </summary>
		[MetaTypeProperty("{C542120C-A374-4837-A645-C06899DFCE5E}")]
		public Guid PerformerParameterUId { get; set; }

		/// <summary>
		/// Gets or sets the identifier of the parameter defining the role to which the process element is assigned
		/// Used when the value of the <see cref="AssignmentType"/> property is <see cref="AssignmentType.ByRoleParameter"/>.
		/// </summary>
		[MetaTypeProperty("{9C848B81-2E7B-46D2-A920-A00FC16993A0}")]
		public Guid RoleParameterUId { get; set; }

		/// <summary>
		/// Gets or sets the type of assignment applied to the process element. 
		/// </summary>
		[MetaTypeProperty("{D48A1677-30DE-4E49-A4B1-9FB169BF5440}")]
		public AssignmentType AssignmentType { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Called once per stored entry; an unrecognized name is left to the base class and ignored
		/// here, so missing entries keep their defaults (Guid.Empty and the default enum value).
		/// </summary>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case PerformerParameterUIdPropertyName:
					PerformerParameterUId = reader.GetGuidValue();
					break;
				case RoleParameterUIdPropertyName:
					RoleParameterUId = reader.GetGuidValue();
					break;
				case AssignmentTypePropertyName:
					AssignmentType = reader.GetEnumValue<AssignmentType>();
					break;
			}
		}

		#endregion

		#region Methods: Public

		
		/// <summary>
		/// Each value is passed with its default, so Guid.Empty identifiers and AssignmentType.None
		/// go through the writer with that default alongside them; reading them back relies on the
		/// property defaults matching these values.
		/// </summary>
		public override void WriteMetaData(DataWriter writer) {
			void WriteGuid(string name, Guid value) {
				writer.WriteValue(name, value, Guid.Empty);
			}
			base.WriteMetaData(writer);
			WriteGuid(PerformerParameterUIdPropertyName, PerformerParameterUId);
			WriteGuid(RoleParameterUIdPropertyName, RoleParameterUId);
			writer.WriteValue(AssignmentTypePropertyName, AssignmentType, AssignmentType.None);
		}

		/// <summary>
		/// Returns a deep clone of the current instance.
		/// </summary>
		public override object Clone() {
			return new ProcessSchemaPerformerAssignmentOptions(this);
		}

		#endregion
	}

	#endregion
}
