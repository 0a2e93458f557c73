/*
 * Keeps an activity's parameters in step with the parameters of another schema, named by
 * SchemaUId, through mappings stored in the owning process schema's Mappings collection.
 * SynchronizeParameters removes parameters whose source is gone, refreshes the remaining mapped
 * ones from source parameters found by the abstract FindSchemaParameterByUId, and adds parameters
 * and mappings for source parameters from GetSchemaParameters that have no target here yet. When
 * MultiInstanceOptions is set, SynchronizeParametersInternal first unpacks the item properties of
 * the input and output collection parameters into Parameters, runs the same synchronization, then
 * packs the result back and rebuilds Parameters from three iteration-count parameters plus both
 * collection parameters. ApplyMetaDataValue reads and WriteMetaData writes each property under its
 * own key, and the copy constructor copies options, the default flow and the parameters.
 */
namespace DorraVex.Core.Process {
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	///<summary>
	///Defines the general functionality of the the process schema activity.
	///</summary>
	[DesignModeGroup(Name = "Behaviour", Position = 3)]
	[DesignModeProperty(Name = "IsForCompensation", MetaPropertyName = IsForCompensationPropertyName, UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "Parameters", MetaPropertyName = ParametersPropertyName, UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "EntitySchemaUId", MetaPropertyName = EntitySchemaUIdPropertyName, UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "IsLogging", Group = "Behaviour", UsageType = DesignModeUsageType.General)]
	[DesignModeProperty(Name = "SerializeToDB", Group = "Behaviour", UsageType = DesignModeUsageType.General)]
	[DesignModeProperty(Name = "MultiInstanceOptions", MetaPropertyName = MultiInstanceOptionsPropertyName, UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "PerformerAssignmentOptions", MetaPropertyName = PerformerAssignmentOptionsPropertyName, UsageType = DesignModeUsageType.None)]
	public abstract class ProcessSchemaActivity : ProcessSchemaParametrizedFlowNode, IParametrizedProcessSchemaElement {

		#region Constants: Private

		/// <summary>
		/// Keys under which each property is stored in meta-data; ApplyMetaDataValue switches on
		/// the same constants that WriteMetaData writes, so a changed value would no longer match
		/// data written under the old key.
		/// </summary>
		private const string IsForCompensationPropertyName = "BP1";
		private const string EntitySchemaUIdPropertyName = "BP4";
		private const string MultiInstanceOptionsPropertyName = "BP6";
		private const string PerformerAssignmentOptionsPropertyName = "BP7";

		#endregion

		#region Constants: Protected

		/// <summary>
		/// Protected so that derived activities can read or write the parameters collection under
		/// the same key.
		/// </summary>
		protected const string ParametersPropertyName = "BP2";

		#endregion

		#region Fields: Private

		/// <summary>
		/// A separate flag is needed because the lookup result may be null, and a null field alone
		/// could not tell "not looked up yet" from "no performer parameter".
		/// </summary>
		private bool _isInitializedPerformerParameter;
		private ProcessSchemaParameter _performerParameter;
		private ProcessSchemaParameterCollection _parameters;
		private ProcessSchemaSequenceFlow _default;
		private Collection<ProcessSchemaIntermediateCatchEvent> _boundaryEventRefs;

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaActivity" /> class.
		/// </summary>
		protected ProcessSchemaActivity() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaActivity"/> class.
		/// </summary>
		/// <param name="source">A copy of the <see cref="ProcessSchemaActivity"/> object.</param>
		protected ProcessSchemaActivity(ProcessSchemaActivity source) : base(source) {
			// Reads the field rather than Default, so copying does not make the source's lazy
			// getter create an empty flow; a source without a default flow gives a copy without
			// one.
			ProcessSchemaSequenceFlow sourceDefault = source._default;
			if (sourceDefault != null) {
				_default = new ProcessSchemaSequenceFlow(sourceDefault);
			}
			IsForCompensation = source.IsForCompensation;
			// Missing options stay null in the copy; present ones are replaced by the result of
			// Clone rather than the source's reference.
			MultiInstanceOptions = (ProcessSchemaMultiInstanceOptions)source.MultiInstanceOptions?.Clone();
			PerformerAssignmentOptions = (ProcessSchemaPerformerAssignmentOptions)source.PerformerAssignmentOptions?.Clone();
			EntitySchemaUId = source.EntitySchemaUId;
			if (source.LoopCharacteristics != null) {
				LoopCharacteristics = new ProcessSchemaLoopCharacteristics(source.LoopCharacteristics);
			}
			// Parameters are copied last, through CloneParameters, which handles the collection's
			// parent meta-schema.
			CloneParameters(source);
		}

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaActivity"/> class.
		/// </summary>
		/// <param name="processSchema">Sets the <see cref="DorraVex.Core.Process.ProcessSchema"/> object.</param>
		protected ProcessSchemaActivity(ProcessSchema processSchema) : base(processSchema) {
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Multi-instance mode is on exactly when MultiInstanceOptions is not null;
		/// SynchronizeParametersInternal and WriteMetaData both depend on this.
		/// </summary>
		internal override bool IsMultiInstanceModeEnabled => MultiInstanceOptions != null;

		internal ProcessSchemaParameter PerformerParameter {
			get {
				// The result of the first lookup, null included, is kept and returned by every
				// later call.
				if (!_isInitializedPerformerParameter) {
					_performerParameter = Parameters.GetPerformerParameter();
					_isInitializedPerformerParameter = true;
				}
				return _performerParameter;
			}
		}
		#endregion

		#region Properties: Public

		[MetaTypeProperty("{24117A03-1401-4EA1-BB71-E32935C6B8FE}")]
		public override ProcessSchemaParameterCollection Parameters {
			get {
				// Created on first access with the owning base process schema as parent;
				// CloneParameters may set the field before that happens.
				return _parameters ?? (_parameters = new ProcessSchemaParameterCollection {
					ParentMetaSchema = BaseProcessSchema
				});
			}
		}

		[MetaTypeProperty("{B6D92F79-A07C-434E-B205-6554C2239351}")]
		public ProcessSchemaMultiInstanceOptions MultiInstanceOptions { get; set; }

		[MetaTypeProperty("{1E6BF112-C7D6-40E5-8448-088FE55F48C7}")]
		public ProcessSchemaPerformerAssignmentOptions PerformerAssignmentOptions { get; set; }

		public ProcessSchemaSequenceFlow Default {
			get {
				// The getter never returns null: reading Default on an activity that has no
				// default flow creates and stores an empty one.
				return _default ?? (_default = new ProcessSchemaSequenceFlow());
			}
			set {
				_default = value;
			}
		}

		public Collection<ProcessSchemaIntermediateCatchEvent> BoundaryEventRefs {
			get {
				// As with Default, reading this creates and stores an empty collection when none
				// is set.
				return _boundaryEventRefs ?? (_boundaryEventRefs = new Collection<ProcessSchemaIntermediateCatchEvent>());
			}
			set {
				_boundaryEventRefs = value;
			}
		}

		[MetaTypeProperty("{B9D7751D-6C54-4ea7-8B79-C5470956A6A2}")]
		public bool IsForCompensation { get; set; }

		[Obsolete("7.16.1 | Property is not in use and will be removed in upcoming releases")]
		public ProcessSchemaLoopCharacteristics LoopCharacteristics { get; set; }

		[MetaTypeProperty("{8461C974-827D-4933-AB68-E847C43EFC9D}")]
		public virtual Guid EntitySchemaUId { get; set; }

		/// <summary>
		/// An empty value makes SynchronizeParameters clear every parameter and its mapping, and a
		/// value equal to the owning schema's UId turns synchronization off.
		/// </summary>
		public virtual Guid SchemaUId { get; set; }

		#endregion

		#region Methods: Private

		/// <summary>
		/// Data types are compared by UId; on a mismatch the source's type is written to both the
		/// parameter and its source value, so the two stay consistent.
		/// </summary>
		private static void SynchronizeParameterDataValueType(ProcessSchemaParameter target, ProcessSchemaParameter source) {
			if (target.DataValueTypeUId != source.DataValueTypeUId) {
				target.DataValueType = source.DataValueType;
				target.SourceValue.DataValueType = source.DataValueType;
			}
		}

		/// <summary>
		/// The target first gets a group object if it has none, then receives the source's value
		/// text, keeping the target's own object.
		/// </summary>
		private static void SynchronizeParameterGroup(ProcessSchemaParameter target, ProcessSchemaParameter source) {
			target.Group = target.Group ?? new LocalizableString();
			if (source.Group != target.Group) {
				target.Group.Value = source.Group.Value;
			}
		}

		/// <summary>
		/// Same scheme as the group: make sure the target has a caption object, then copy the
		/// source's caption text into it.
		/// </summary>
		private static void SynchronizeParameterCaption(ProcessSchemaParameter target, ProcessSchemaParameter source) {
			target.Caption = target.Caption ?? new LocalizableString();
			if (source.Caption != target.Caption) {
				target.Caption.Value = source.Caption.Value;
			}
		}

		/// <summary>
		/// Fills only a target that has no value source from a source that has one; existing target
		/// values are left untouched. The new value is a copy bound to the target parameter, and it
		/// is also set as the mapping's Source so that the parameter and the mapping refer to the
		/// same value.
		/// </summary>
		private static void SynchronizeParameterMappingInfo(ProcessSchemaParameter target, ProcessSchemaParameter source, ProcessSchemaMapping mappingInfo) {
			ProcessSchemaParameterValue schemaParameterValue = target.SourceValue;
			ProcessSchemaParameterValue sourceValue = source.SourceValue;
			if (schemaParameterValue.Source == ProcessSchemaParameterValueSource.None && sourceValue.Source != ProcessSchemaParameterValueSource.None) {
				var value = new ProcessSchemaParameterValue(sourceValue) {
					ProcessParameter = target,
					ModifiedInSchemaUId = sourceValue.ModifiedInSchemaUId
				};
				target.SourceValue = value;
				mappingInfo.Source = value;
			}
		}

		/// <summary>
		/// When the source never created its parameters, the copy keeps a null field and its own
		/// lazy getter makes an empty collection later.
		/// </summary>
		private void CloneParameters(ProcessSchemaActivity source) {
			ProcessSchemaParameterCollection sourceParameters = source._parameters;
			if (sourceParameters == null) {
				return;
			}
			// The source collection's parent is pointed at the source activity's parent
			// meta-schema only while the copy is built, then restored, so the source ends as it
			// began.
			IMetaSchema schema = sourceParameters.ParentMetaSchema;
			sourceParameters.ParentMetaSchema = (MetaSchema)source.ParentMetaSchema;
			_parameters = new ProcessSchemaParameterCollection(sourceParameters);
			sourceParameters.ParentMetaSchema = (MetaSchema)schema;
		}

		/// <summary>
		/// The value is filled from the mapping first, then the definition fields are copied.
		/// </summary>
		private void SynchronizeParameter(ProcessSchemaParameter target, ProcessSchemaParameter source, ProcessSchemaMapping mappingInfo) {
			SynchronizeParameterMappingInfo(target, source, mappingInfo);
			SynchronizeParameter(target, source);
		}

		/// <summary>
		/// Maps a source-schema parameter onto this element's parameter, recorded as created and
		/// modified in the base schema. The target path uses doubled braces to emit literal braces,
		/// for example "[Element:{e}].[Parameter:{p}]" for element UId e and parameter UId p. Each
		/// call gets a fresh mapping UId.
		/// </summary>
		private ProcessSchemaMapping CreateProcessSchemaMapping(ProcessSchemaParameter sourceParameter, ProcessSchemaParameter targetParameter) {
			return new ProcessSchemaMapping {
				CreatedInSchemaUId = BaseProcessSchema.UId,
				ModifiedInSchemaUId = BaseProcessSchema.UId,
				Name = Name,
				ParentMetaSchema = BaseProcessSchema,
				Source = sourceParameter.SourceValue,
				SourceSchemaUId = SchemaUId,
				SourceParameterUId = sourceParameter.UId,
				TargetUId = targetParameter.UId,
				TargetMetaPath = string.Format("[Element:{{{0}}}].[Parameter:{{{1}}}]", UId, targetParameter.UId),
				UId = Guid.NewGuid()
			};
		}

		/// <summary>
		/// True when no mapping from this source parameter, keyed by SchemaUId and the parameter
		/// UId, targets a parameter of this element; mappings that target other elements'
		/// parameters do not count.
		/// </summary>
		private bool GetHasNotContainedTargetParameter(ProcessSchemaParameter sourceParameter) {
			foreach (ProcessSchemaMapping item in BaseProcessSchema.Mappings.FindMappingsBySource(SchemaUId, sourceParameter.UId)) {
				if (Parameters.FindByUId(item.TargetUId) != null) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// For each parameter that has a mapping, the mapping's source data type is reset to the
		/// parameter's type. When the source parameter still exists and the parameter is not
		/// dynamic, its definition and empty value are refreshed from the source. Parameters
		/// without a mapping are skipped.
		/// </summary>
		private void UpdateParameters() {
			ProcessSchemaMappingCollection mappings = BaseProcessSchema.Mappings;
			foreach (ProcessSchemaParameter parameter in Parameters) {
				ProcessSchemaMapping mapping = mappings.FindByTargetUId(parameter.UId);
				if (mapping == null) {
					continue;
				}
				ProcessSchemaParameter userTaskParameter = FindSchemaParameterByUId(mapping.SourceParameterUId);
				mapping.Source.DataValueType = parameter.DataValueType;
				if (userTaskParameter != null && !parameter.IsDynamic) {
					SynchronizeParameter(parameter, userTaskParameter, mapping);
				}
			}
		}

		/// <summary>
		/// Collects the parameters to drop: unmapped parameters created in the source schema, and
		/// mapped, non-dynamic parameters whose source parameter no longer exists. For the second
		/// group the mapping is removed right here. Unmapped parameters created elsewhere are kept.
		/// </summary>
		private ICollection<ProcessSchemaParameter> GetRemovedSchemaParameters() {
			ProcessSchemaMappingCollection mappings = BaseProcessSchema.Mappings;
			var removedParameters = new List<ProcessSchemaParameter>();
			foreach (ProcessSchemaParameter parameter in Parameters) {
				ProcessSchemaMapping mapping = mappings.FindByTargetUId(parameter.UId);
				if (mapping == null) {
					if (parameter.CreatedInSchemaUId == SchemaUId) {
						removedParameters.Add(parameter);
					}
					continue;
				}
				if (FindSchemaParameterByUId(mapping.SourceParameterUId) != null || parameter.IsDynamic) {
					continue;
				}
				removedParameters.Add(parameter);
				mappings.Remove(mapping);
			}
			return removedParameters;
		}

		/// <summary>
		/// A parameter of any parametrized element in the base schema whose value text contains a
		/// removed parameter's UId (hyphenated "D" format, compared case-insensitively) is marked
		/// invalid, together with its element.
		/// </summary>
		private void InvalidateDependentElements(ICollection<ProcessSchemaParameter> removedParameters) {
			foreach (BaseProcessSchemaElement element in BaseProcessSchema.BaseElements) {
				var parametrizedElement = element as IParametrizedProcessSchemaElement;
				if (parametrizedElement == null) {
					continue;
				}
				foreach (ProcessSchemaParameter parameter in parametrizedElement.Parameters) {
					string sourceValue = parameter.SourceValue.Value;
					foreach (ProcessSchemaParameter removedParameter in removedParameters) {
						string uid = removedParameter.UId.ToString("D");
						if (sourceValue.IsNotNullOrEmpty() && sourceValue.IndexOf(uid, StringComparison.OrdinalIgnoreCase) > -1) {
							element.IsValid = false;
							parameter.IsValid = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// The interface call goes through SynchronizeParametersInternal, which handles
		/// multi-instance mode; calling the public SynchronizeParameters directly does not.
		/// </summary>
		void IParametrizedProcessSchemaElement.SynchronizeParameters() {
			SynchronizeParametersInternal();
		}

		/// <summary>
		/// The index counts every source parameter, already mapped ones included, so new parameters
		/// are inserted at their position in source order. For example, with source parameters A, B
		/// and C, where A is mapped, B matches an existing parameter by name and C is missing, B
		/// only gets a new mapping and C is inserted at index 2.
		/// </summary>
		private void FillNewSchemaParameters() {
			var index = 0;
			ProcessSchemaMappingCollection mappings = BaseProcessSchema.Mappings;
			foreach (ProcessSchemaParameter processElement in GetSchemaParameters()) {
				if (GetHasNotContainedTargetParameter(processElement)) {
					ProcessSchemaParameter targetParameter = Parameters.FindByName(processElement.Name);
					if (targetParameter == null) {
						targetParameter = CreateElementParameterFromUserTaskSchemaParameter(processElement);
						Parameters.Insert(index, targetParameter);
					}
					mappings.Add(CreateProcessSchemaMapping(processElement, targetParameter));
				}
				index++;
			}
		}

		/// <summary>
		/// The copy gets a new UId and this element as its container. A non-null
		/// DefValueForExistingProcess on the source becomes both the value and the display value.
		/// </summary>
		private ProcessSchemaParameter CreateElementParameterFromUserTaskSchemaParameter(ProcessSchemaParameter source) {
			var result = new ProcessSchemaParameter(source) {
				UId = Guid.NewGuid(),
				ContainerUId = UId,
				ParentMetaSchema = BaseProcessSchema
			};
			string defValue = source.SourceValue.DefValueForExistingProcess;
			if (defValue == null) {
				return result;
			}
			result.SourceValue.Value = defValue;
			result.SourceValue.DisplayValue = defValue;
			return result;
		}

		/// <summary>
		/// Synchronization is skipped when the base schema or this element has an empty UId, or
		/// when SchemaUId names the base schema itself.
		/// </summary>
		private bool GetCanSynchronizeParameters() {
			return !(BaseProcessSchema.UId.IsEmpty() || SchemaUId.Equals(BaseProcessSchema.UId) || UId.IsEmpty());
		}

		private ProcessSchemaParameter GetInputCollectionParameter() {
			return Parameters.GetByUId(MultiInstanceOptions.InputCollectionParameterUId);
		}

		private ProcessSchemaParameter GetOutputCollectionParameter() {
			return Parameters.GetByUId(MultiInstanceOptions.OutputCollectionParameterUId);
		}

		/// <summary>
		/// Spreads a flat parameter list into item properties. Variable parameters go to both
		/// sides: the input side gets one clone, and the output side gets a second clone whose UId
		/// is combined with the output collection's UId through Xor and whose source value is
		/// cleared. Out parameters go only to the output side, and all others only to the input
		/// side.
		/// </summary>
		private void FillCollectionParameters(ProcessSchemaParameter inputCollectionParameter, ProcessSchemaParameter outputCollectionParameter,
			ProcessSchemaParameterCollection parameters) {
			ProcessSchemaNestedParameterCollection itemProperties = inputCollectionParameter.ItemProperties;
			ProcessSchemaNestedParameterCollection outputItemProperties = outputCollectionParameter.ItemProperties;
			foreach (ProcessSchemaParameter param in parameters) {
				var parameter = (ProcessSchemaParameter)param.Clone();
				if (param.Direction == ProcessSchemaParameterDirection.Variable) {
					itemProperties.Add(parameter);
					var outputParameter = (ProcessSchemaParameter)param.Clone();
					outputParameter.UId = outputParameter.UId.Xor(outputCollectionParameter.UId);
					outputParameter.SourceValue.ClearParameterSourceValue();
					outputItemProperties.Add(outputParameter);
				} else if (param.Direction == ProcessSchemaParameterDirection.Out) {
					outputItemProperties.Add(parameter);
				} else {
					itemProperties.Add(parameter);
				}
			}
		}

		/// <summary>
		/// This is the reverse of FillCollectionParameters: all input item properties are taken,
		/// but only Out ones from the output side, because each Variable parameter's output twin
		/// would otherwise appear twice.
		/// </summary>
		private void LoadCollectionParameters(ProcessSchemaParameterCollection parameters, ProcessSchemaParameter inputCollectionParameter, ProcessSchemaParameter outputCollectionParameter) {
			foreach (ProcessSchemaParameter nestedParameter in inputCollectionParameter.ItemProperties) {
				parameters.Add((ProcessSchemaParameter)nestedParameter.Clone());
			}
			foreach (ProcessSchemaParameter nestedParameter in outputCollectionParameter.ItemProperties) {
				if (nestedParameter.Direction == ProcessSchemaParameterDirection.Out) {
					parameters.Add((ProcessSchemaParameter)nestedParameter.Clone());
				}
			}
		}

		private void LoadCountParameters(ProcessSchemaParameterCollection parameters, IEnumerable<ProcessSchemaParameter> countParameters) {
			parameters.AddRange(countParameters);
		}

		private void SynchronizeParametersInternal() {
			if (!IsMultiInstanceModeEnabled) {
				SynchronizeParameters();
				return;
			}

			// The collection and count parameters are copied before Parameters is cleared, because
			// each of them is looked up by UId in Parameters.
			ProcessSchemaParameter inputCollectionParameter = GetClonedInputCollectionParameter();
			ProcessSchemaParameter outputCollectionParameter = GetClonedOutputCollectionParameter();

			ProcessSchemaParameter[] countParameters = {
				GetClonedCompletedIterationsCountParameter(),
				GetClonedTerminatedIterationsCountParameter(),
				GetClonedTotalIterationsCountParameter()
			};

			// The flattened item properties act as ordinary parameters while synchronization runs.
			Parameters.Clear();
			LoadCollectionParameters(Parameters, inputCollectionParameter, outputCollectionParameter);

			// Emptied so that FillCollectionParameters rebuilds them from the synchronized list
			// instead of adding duplicates.
			inputCollectionParameter.ItemProperties.Clear();
			outputCollectionParameter.ItemProperties.Clear();

			SynchronizeParameters();
			FillCollectionParameters(inputCollectionParameter, outputCollectionParameter, Parameters);

			// The final list holds the three count parameters followed by the input and output
			// collection parameters.
			Parameters.Clear();
			LoadCountParameters(Parameters, countParameters);

			Parameters.Add(inputCollectionParameter);
			Parameters.Add(outputCollectionParameter);
		}

		/// <summary>
		/// Uses a copy of the existing count parameter when its UId is found; otherwise it creates
		/// one and records the new UId in MultiInstanceOptions so that the next synchronization
		/// finds it. The two methods below follow the same scheme.
		/// </summary>
		private ProcessSchemaParameter GetClonedCompletedIterationsCountParameter() {
			if (!TryCopyParameter(MultiInstanceOptions.CompletedIterationsCountParameterUId, out ProcessSchemaParameter parameter)) {
				parameter = CreateIntegerParameter("CompletedIterationsCount", 
					new LocalizableString("DorraVex.Nui", "ProcessSchemaDesigner.CompletedIterationsCountParameter.Caption")
				);
				MultiInstanceOptions.CompletedIterationsCountParameterUId = parameter.UId;
			}
			return parameter;
		}

		private ProcessSchemaParameter GetClonedTerminatedIterationsCountParameter() {
			if (!TryCopyParameter(MultiInstanceOptions.TerminatedIterationsCountParameterUId, out ProcessSchemaParameter parameter)) {
				parameter = CreateIntegerParameter("TerminatedIterationsCount", 
					new LocalizableString("DorraVex.Nui", "ProcessSchemaDesigner.TerminatedIterationsCountParameter.Caption")
				);
				MultiInstanceOptions.TerminatedIterationsCountParameterUId = parameter.UId;
			}
			return parameter;
		}

		private ProcessSchemaParameter GetClonedTotalIterationsCountParameter() {
			if (!TryCopyParameter(MultiInstanceOptions.TotalIterationsCountParameterUId, out ProcessSchemaParameter parameter)) {
				parameter = CreateIntegerParameter("TotalIterationsCount",
					new LocalizableString("DorraVex.Nui", "ProcessSchemaDesigner.TotalIterationsCountParameter.Caption")
				);
				MultiInstanceOptions.TotalIterationsCountParameterUId = parameter.UId;
			}
			return parameter;
		}

		/// <summary>
		/// Creates an integer Out parameter with no value source, owned by and recorded as created
		/// in ProcessSchema.
		/// </summary>
		private ProcessSchemaParameter CreateIntegerParameter(string name, LocalizableString caption) {
			DataValueTypeManager dataValueTypeManager = ProcessSchema.SystemUserConnection.DataValueTypeManager;
			var parameter = new ProcessSchemaParameter(ProcessSchema) {
				UId = Guid.NewGuid(),
				Name = name,
				Caption = caption,
				SourceValue = new ProcessSchemaParameterValue {
					Source = ProcessSchemaParameterValueSource.None
				},
				DataValueType = new IntegerDataValueType(dataValueTypeManager),
				Direction = ProcessSchemaParameterDirection.Out,
				CreatedInSchemaUId = ProcessSchema.UId,
				ModifiedInSchemaUId = ProcessSchema.UId
			};
			return parameter;
		}

		private ProcessSchemaParameter GetClonedOutputCollectionParameter() {
			return (ProcessSchemaParameter)GetOutputCollectionParameter().Clone();
		}

		private ProcessSchemaParameter GetClonedInputCollectionParameter() {
			return (ProcessSchemaParameter)GetInputCollectionParameter().Clone();
		}

		/// <summary>
		/// False when no parameter has this UId, or when the clone is not a ProcessSchemaParameter.
		/// </summary>
		private bool TryCopyParameter(Guid parameterUId, out ProcessSchemaParameter parameterCopy) {
			parameterCopy = Parameters.FindByUId(parameterUId)?.Clone() as ProcessSchemaParameter;
			return parameterCopy != null;
		}
		#endregion

		#region Methods: Protected

		/// <summary>
		/// The base class reads its own keys first, and keys not listed here are ignored. Nested
		/// objects are read between ReadInto and ReadOut, and each options object is assigned only
		/// after it has been fully read.
		/// </summary>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case IsForCompensationPropertyName:
					IsForCompensation = reader.GetBoolValue();
					break;
				case ParametersPropertyName:
					reader.ReadInto();
					Parameters.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case EntitySchemaUIdPropertyName:
					EntitySchemaUId = reader.GetGuidValue();
					break;
				case PerformerAssignmentOptionsPropertyName: {
					var options = new ProcessSchemaPerformerAssignmentOptions();
					reader.ReadInto();
					options.ReadMetaData(reader);
					reader.ReadOut();
					PerformerAssignmentOptions = options;
					break;
				}
				case MultiInstanceOptionsPropertyName: {
					var options = new ProcessSchemaMultiInstanceOptions();
					reader.ReadInto();
					options.ReadMetaData(reader);
					reader.ReadOut();
					MultiInstanceOptions = options;
					break;
				}
			}
		}

		/// <summary>
		/// Each parameter's mapping is removed from the schema before the collection is cleared.
		/// </summary>
		protected void ClearParameters() {
			foreach (ProcessSchemaParameter processParameter in Parameters) {
				ProcessSchemaMapping mapping = BaseProcessSchema.Mappings.FindByTargetUId(processParameter.UId);
				BaseProcessSchema.Mappings.Remove(mapping);
			}
			Parameters.Clear();
		}

		/// <summary>
		/// An empty list does nothing. Otherwise, elements that refer to the removed parameters are
		/// flagged invalid, and then the parameters are taken out of this collection.
		/// </summary>
		protected void RemoveSchemaParameters(ICollection<ProcessSchemaParameter> parametersToRemove) {
			if (!parametersToRemove.Any()) {
				return;
			}
			InvalidateDependentElements(parametersToRemove);
			parametersToRemove.ForEach(parameter => Parameters.Remove(parameter));
		}

		/// <summary>
		/// Derived activities supply the source schema's parameters; a null from
		/// FindSchemaParameterByUId is treated as "source parameter removed".
		/// </summary>
		protected abstract ProcessSchemaParameter FindSchemaParameterByUId(Guid schemaParameterUId);
		protected abstract ProcessSchemaParameterCollection GetSchemaParameters();

		#endregion


		#region Methods: Internal

		/// <summary>
		/// Copies the definition of a parameter but not its UId or value. ReferenceSchemaUId is
		/// overwritten only when the source has a non-empty one that differs.
		/// </summary>
		internal static void SynchronizeParameter(ProcessSchemaParameter target, ProcessSchemaParameter source) {
			SynchronizeParameterCaption(target, source);
			SynchronizeParameterGroup(target, source);
			SynchronizeParameterDataValueType(target, source);
			target.Name = source.Name;
			target.IsRequired = source.IsRequired;
			target.IsPerformer = source.IsPerformer;
			target.IsValueSerializable = source.IsValueSerializable;
			target.Direction = source.Direction;
			if (source.ReferenceSchemaUId.IsNotEmpty() && source.ReferenceSchemaUId != target.ReferenceSchemaUId) {
				target.ReferenceSchemaUId = source.ReferenceSchemaUId;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Writes the object's meta-data to the specified <see cref="T:DorraVex.Common.DataWriter"/>.
		/// </summary>
		/// <param name="writer">The <see cref="T:DorraVex.Common.DataWriter" /> object to write the object's meta-data.</param>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(IsForCompensationPropertyName, IsForCompensation, false);
			writer.WriteValue(EntitySchemaUIdPropertyName, EntitySchemaUId, Guid.Empty);
			// Options are written only when set, so reading back leaves them null and
			// multi-instance mode stays off.
			if (MultiInstanceOptions != null) {
				writer.WriteStartObject(MultiInstanceOptionsPropertyName);
				MultiInstanceOptions.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
			if (PerformerAssignmentOptions != null) {
				writer.WriteStartObject(PerformerAssignmentOptionsPropertyName);
				PerformerAssignmentOptions.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
			// The parameters collection is always written, even when it is empty.
			writer.WriteStartCollection(ParametersPropertyName);
			Parameters.WriteMetaData(writer);
			writer.WriteFinishCollection();
		}

		/// <summary>
		/// Writes the data for the DorraVex UI.
		/// </summary>
		/// <param name="writer">The data writer.</param>
		public override void WriteUIData(DataWriter writer) {
			base.WriteUIData(writer);
			// The UI gets the compensation flag as the visibility of the compensation marker.
			writer.WriteValue("CompensationMarkerVisible", IsForCompensation, false);
		}

		/// <summary>
		/// Writes the specified property data for the DorraVex UI.
		/// </summary>
		/// <param name="writer">The data writer.</param>
		/// <param name="propertyName">The property name.</param>
		public override void WriteUIPropertyData(DataWriter writer, string propertyName) {
			base.WriteUIPropertyData(writer, propertyName);
			// The marker value is resent only when the changed property is IsForCompensation.
			if (propertyName == "IsForCompensation") {
				writer.WriteValue("CompensationMarkerVisible", IsForCompensation, false);
			}
		}

		/// <summary>
		/// Synchronize activity Properties.
		/// </summary>
		public virtual void SynchronizeParameters() {
			if (!GetCanSynchronizeParameters()) {
				return;
			}
			if (SchemaUId.IsEmpty()) {
				ClearParameters();
				return;
			}
			// Stale parameters are removed first, so UpdateParameters does not touch parameters
			// whose source is gone, and new ones are added last against the cleaned mappings.
			ICollection<ProcessSchemaParameter> removedParameters = GetRemovedSchemaParameters();
			RemoveSchemaParameters(removedParameters);
			UpdateParameters();
			FillNewSchemaParameters();
		}

		/// <summary>
		/// Reading Parameters here also creates the collection when it does not exist yet.
		/// </summary>
		public virtual ProcessSchemaParameterCollection ForceGetParameters() {
			return Parameters;
		}

		#endregion
	}
}
