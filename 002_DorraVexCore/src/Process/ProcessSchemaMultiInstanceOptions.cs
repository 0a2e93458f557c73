/*
 * Holds the multi-instance settings of a process schema element: an execution mode, an error flag,
 * and the UIds of the parameters that supply the input collection, receive the output collection
 * and receive the completed, terminated and total iteration counts. WriteMetaData writes each
 * value under a short private key. ApplyMetaDataValue is called with the reader positioned on one
 * value and matches that same key to set the property back, so both methods depend on the
 * constants staying in step. Clone goes through a private copy constructor that copies the seven
 * properties into a new instance.
 */
using System;

namespace DorraVex.Core.Process {
	using DorraVex.Common;

	/// <summary>
	/// Класс параметров многопоточного исполнения.
	/// </summary>
	[DesignModeProperty(Name = "IgnoreErrors", MetaPropertyName = IgnoreErrorsPropertyName,
		UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "InputCollectionParameterUId", MetaPropertyName = InputCollectionParameterUIdPropertyName,
		UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "OutputCollectionParameterUId",
		MetaPropertyName = OutputCollectionParameterUIdPropertyName, UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "CompletedIterationsCountParameterUId",
		MetaPropertyName = CompletedIterationsCountParameterUIdPropertyName, UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "TerminatedIterationsCountParameterUId",
		MetaPropertyName = TerminatedIterationsCountParameterUIdPropertyName, UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "TotalIterationsCountParameterUId",
		MetaPropertyName = TotalIterationsCountParameterUIdPropertyName, UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "ExecutionMode", MetaPropertyName = ExecutionModePropertyName,
		UsageType = DesignModeUsageType.None)]
	public class ProcessSchemaMultiInstanceOptions : MetaItem {
		#region Constants: Private

		/// <summary>
		/// Keys under which each property is stored in metadata. WriteMetaData and
		/// ApplyMetaDataValue both use them, so renaming one changes the stored format, and data
		/// saved under the old key would no longer be read into its property.
		/// </summary>
		private const string IgnoreErrorsPropertyName = "JE1";
		private const string InputCollectionParameterUIdPropertyName = "JE2";
		private const string OutputCollectionParameterUIdPropertyName = "JE3";
		private const string ExecutionModePropertyName = "JE4";
		private const string CompletedIterationsCountParameterUIdPropertyName = "JE5";
		private const string TerminatedIterationsCountParameterUIdPropertyName = "JE6";
		private const string TotalIterationsCountParameterUIdPropertyName = "JE7";

		#endregion
		
		#region Constructors: Private

		/// <summary>
		/// Copies only the seven properties declared here. A property added to this class must also
		/// be added here, or Clone will leave it at its default.
		/// </summary>
		private ProcessSchemaMultiInstanceOptions(ProcessSchemaMultiInstanceOptions source) {
			IgnoreErrors = source.IgnoreErrors;
			InputCollectionParameterUId = source.InputCollectionParameterUId;
			OutputCollectionParameterUId = source.OutputCollectionParameterUId;
			CompletedIterationsCountParameterUId = source.CompletedIterationsCountParameterUId;
			TerminatedIterationsCountParameterUId = source.TerminatedIterationsCountParameterUId;
			TotalIterationsCountParameterUId = source.TotalIterationsCountParameterUId;
			ExecutionMode = source.ExecutionMode;
		}

		#endregion

		#region Constructors: Public

		public ProcessSchemaMultiInstanceOptions() {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Режим исполнения параллельных задач.
		/// </summary>
		[MetaTypeProperty("{59364F37-A3A1-4C3C-A8E9-B0521BD65283}")]
		public MultiInstanceExecutionMode ExecutionMode {
			get; set;
		}

		/// <summary>
		/// Идентификатор входной коллекции для использования в параллельном выполнении.
		/// </summary>
		[MetaTypeProperty("{8794C0A7-41A0-499F-BE83-E7337A43D25D}")]
		public Guid InputCollectionParameterUId {
			get; set;
		}

		/// <summary>
		/// Идентификатор выходной коллекции для использования в параллельном выполнении.
		/// </summary>
		[MetaTypeProperty("{63BBD230-8BD2-426F-91BE-32083A821E81}")]
		public Guid OutputCollectionParameterUId {
			get; set;
		}

		/// <summary>
		/// Выходной параметр, в который записывается количество выполненных итераций.
		/// </summary>
		[MetaTypeProperty("{8D325BAA-5153-48C6-9C12-1B1610C253DA}")]
		public Guid CompletedIterationsCountParameterUId {
			get; set;
		}

		/// <summary>
		/// Выходной параметр, в который записывается количество прерванных итераций.
		/// </summary>
		[MetaTypeProperty("{CFF0E7AC-1F0A-46A6-B9AE-D1D2D524B3AF}")]
		public Guid TerminatedIterationsCountParameterUId {
			get; set;
		}

		/// <summary>
		/// Выходной параметр, в который записывается общее количество итераций.
		/// </summary>
		[MetaTypeProperty("{8BEC1CF5-EF50-4304-9874-5150C905661F}")]
		public Guid TotalIterationsCountParameterUId {
			get; set;
		}

		/// <summary>
		/// Приостанавливать, если подпроцесс с ошибкой.
		/// </summary>
		[MetaTypeProperty("{F105FC11-26B7-467D-9B48-B6B2276DED87}")]
		public bool IgnoreErrors {
			get; set;
		}

		#endregion

		#region Methods: Protected
		
		/// <summary>
		/// Handles one value per call: the base class sees it first, then the switch sets the
		/// property whose key matches reader.CurrentName. Keys not listed fall through without
		/// effect here, and a property whose key is absent from the data keeps the value it already
		/// had.
		/// </summary>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case IgnoreErrorsPropertyName:
					IgnoreErrors = reader.GetBoolValue();
					break;
				case InputCollectionParameterUIdPropertyName:
					InputCollectionParameterUId = reader.GetGuidValue();
					break;
				case OutputCollectionParameterUIdPropertyName:
					OutputCollectionParameterUId = reader.GetGuidValue();
					break;
				case CompletedIterationsCountParameterUIdPropertyName:
					CompletedIterationsCountParameterUId = reader.GetGuidValue();
					break;
				case TerminatedIterationsCountParameterUIdPropertyName:
					TerminatedIterationsCountParameterUId = reader.GetGuidValue();
					break;
				case TotalIterationsCountParameterUIdPropertyName:
					TotalIterationsCountParameterUId = reader.GetGuidValue();
					break;
				case ExecutionModePropertyName:
					// Read back under the same key WriteMetaData uses, where Sequential is passed
					// as the default value.
					ExecutionMode = reader.GetEnumValue<MultiInstanceExecutionMode>();
					break;
			}
		}

		#endregion
		
		#region Methods: Public

		/// <summary>
		/// Writes the base metadata first, then each property under its key, each paired with a
		/// default: false for IgnoreErrors, Guid.Empty for the five parameter UIds and
		/// MultiInstanceExecutionMode.Sequential for the mode.
		/// </summary>
		public override void WriteMetaData(DataWriter writer) {
			// Local helper so the five Guid properties share the Guid.Empty default instead of
			// repeating it.
			void WriteGuid(string name, Guid value) {
				writer.WriteValue(name, value, Guid.Empty);
			}
			base.WriteMetaData(writer);
			writer.WriteValue(IgnoreErrorsPropertyName, IgnoreErrors, false);
			WriteGuid(InputCollectionParameterUIdPropertyName, InputCollectionParameterUId);
			WriteGuid(OutputCollectionParameterUIdPropertyName, OutputCollectionParameterUId);
			WriteGuid(CompletedIterationsCountParameterUIdPropertyName, CompletedIterationsCountParameterUId);
			WriteGuid(TerminatedIterationsCountParameterUIdPropertyName, TerminatedIterationsCountParameterUId);
			WriteGuid(TotalIterationsCountParameterUIdPropertyName, TotalIterationsCountParameterUId);
			writer.WriteValue(ExecutionModePropertyName, ExecutionMode, MultiInstanceExecutionMode.Sequential);
		}

		/// <summary>
		/// The copy is independent of this instance: all seven properties are value types (bool,
		/// Guid, enum), so later changes to one object do not reach the other.
		/// </summary>
		public override object Clone() {
			return new ProcessSchemaMultiInstanceOptions(this);
		}
		
		#endregion
	}
}
