/*
 * Base event element holding a lazily built parameter collection and an entity schema identifier,
 * both serialized under short meta-property keys. The Parameters getter creates its collection on
 * first access and lets subclasses seed it through InitializeSchemaParameters. ForceGetParameters
 * instead builds a new collection, copies the current parameters into it and lets FillParameters
 * add the entity schema parameter with its value. The helpers create parameters owned by this
 * element, add one only when no parameter of that name exists, and set its source value.
 */
namespace DorraVex.Core.Process {
    using System;
    using DorraVex.Common;

    #region Class: ProcessSchemaEvent

    [DesignModeProperty(
		Name = "Parameters",
		MetaPropertyName = ParametersPropertyName,
		UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(
		Name = "EntitySchemaUId",
		MetaPropertyName = EntitySchemaUIdPropertyName,
		UsageType = DesignModeUsageType.None)]
	public class ProcessSchemaEvent : ProcessSchemaParametrizedFlowNode, IParametrizedProcessSchemaElement {
		#region Constants: Private

		/// <summary>
		/// Short keys shared by ApplyMetaDataValue and WriteMetaData; both must use the same keys
		/// for stored metadata to round-trip.
		/// </summary>
		private const string ParametersPropertyName = "FC1";
		private const string EntitySchemaUIdPropertyName = "FC2";

		#endregion
		
		#region Constants: Public

		/// <summary>
		/// Name of the process parameter to store the entity schema Id.
		/// </summary>
		public const string EntitySchemaUIdParameterName = "EntitySchemaUId";
		
		/// <summary>
		/// Name of the process parameter to store entity record Id.
		/// </summary>
		public const string RecordIdParameterName = "RecordId";
		
		#endregion

		#region Fields: Private

		/// <summary>
		/// Null until the Parameters getter or the copy constructor creates it.
		/// </summary>
		private ProcessSchemaParameterCollection _parameters;
		/// <summary>
		/// Used only when FillParameters has to create the entity schema parameter; an existing
		/// parameter of that name keeps its own identifier.
		/// </summary>
		private readonly Guid _entitySchemaUIdParameterUId = new Guid("{D440E089-58D5-41DF-A88D-72DD24B21256}");
		private readonly LocalizableString _captionRecordIdParameter =
			new LocalizableString("DorraVex.Core", "ProcessSchemaStartSignalEvent.Parameters.RecordId.Caption");

		#endregion
		
		#region Constructors: Public

		public ProcessSchemaEvent() { }

		public ProcessSchemaEvent(ProcessSchemaEvent source) : base(source) {
			EntitySchemaUId = source.EntitySchemaUId;
			var sourceCollection = source._parameters;
			if (sourceCollection != null) {
				// The source collection's parent schema is swapped for the source element's parent
				// schema during the copy, then restored, so the source collection ends as it
				// began. If the source never built its parameters, this element builds them lazily
				// later.
				var oldMetaSchema = sourceCollection.ParentMetaSchema;
				sourceCollection.ParentMetaSchema = (MetaSchema)source.ParentMetaSchema;
				_parameters = new ProcessSchemaParameterCollection(sourceCollection);
				sourceCollection.ParentMetaSchema = oldMetaSchema;
			}
		}

		public ProcessSchemaEvent(ProcessSchema processSchema) : base(processSchema) { }

		#endregion

		#region Properties: Public

		[MetaTypeProperty("{6175B47D-3E11-4DBA-8C16-D4461658B0AC}")]
		public override ProcessSchemaParameterCollection Parameters {
			// The first read builds a collection tied to the owning process schema and passes it
			// to the subclass hook. Later reads return the same instance.
			get {
				if (_parameters != null) {
					return _parameters;
				}
				_parameters = new ProcessSchemaParameterCollection {
					ParentMetaSchema = ProcessSchema
				};
				InitializeSchemaParameters(_parameters);
				return _parameters;
			}
		}
		
		[MetaTypeProperty("{FB2F1056-8439-4CFC-983A-B6EDD105EF15}")]
		public virtual Guid EntitySchemaUId { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// After the base applies its values, the parameters key reads the nested collection into
		/// Parameters, creating it first if needed. ReadInto and ReadOut bracket that nested read.
		/// </summary>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case ParametersPropertyName:
					reader.ReadInto();
					Parameters.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case EntitySchemaUIdPropertyName:
					EntitySchemaUId = reader.GetGuidValue();
					break;
			}
		}
		
		/// <summary>
		/// Empty hook, called once when the Parameters getter first builds the collection.
		/// </summary>
		protected virtual void InitializeSchemaParameters(ProcessSchemaParameterCollection parameters) {
		}

		/// <summary>
		/// Adds the entity schema parameter if missing, then stores EntitySchemaUId as text. An
		/// unset id becomes "00000000-0000-0000-0000-000000000000", which is not empty, so the
		/// source becomes Value.
		/// </summary>
		protected virtual void FillParameters(ProcessSchemaParameterCollection parameters) {
			var entitySchemaUIdParameter = AddParameterIfNotExists(parameters, _entitySchemaUIdParameterUId, 
				EntitySchemaUIdParameterName, DataValueType.GuidDataValueTypeUId);
			AssignParameterValue(entitySchemaUIdParameter, EntitySchemaUId.ToString());
		}

		/// <summary>
		/// Resolves the name in this element's own Parameters, not in a collection passed to
		/// FillParameters.
		/// </summary>
		protected void AssignParameterValue(string parameterName, string value) {
			ProcessSchemaParameter parameter = Parameters.GetByName(parameterName);
			AssignParameterValue(parameter, value);
		}
		
		protected void AssignParameterValue(ProcessSchemaParameter parameter, string value) {
			ProcessSchemaParameterValue parameterValue = parameter.SourceValue;
			parameterValue.Value = value;
			// A null or empty value marks the source Constant, any other value marks it Value; for
			// example "abc" gives Value and "" gives Constant.
			parameterValue.Source = StringUtilities.IsNullOrEmpty(value)
				? ProcessSchemaParameterValueSource.Constant
				: ProcessSchemaParameterValueSource.Value;
		}

		/// <summary>
		/// The new parameter records this element's UId both as its container and as the element it
		/// was created in.
		/// </summary>
		protected ProcessSchemaParameter CreateParameter(Guid uId, string name, Guid dataValueTypeUId) {
			return new ProcessSchemaParameter {
				UId = uId,
				DataValueTypeUId = dataValueTypeUId,
				Name = name,
				ContainerUId = UId,
				CreatedInSchemaUId = UId
			};
		}

		protected ProcessSchemaParameter AddParameterIfNotExists(ProcessSchemaParameterCollection parameters, 
				Guid uId, string name, Guid dataValueTypeUId) {
			// Matching is by name only, so an existing parameter with that name is returned
			// unchanged even if its UId or type differ.
			var parameter = parameters.FindByName(name);
			if (parameter != null) {
				return parameter;
			}
			parameter = CreateParameter(uId, name, dataValueTypeUId);
			parameters.Add(parameter);
			return parameter;
		}

		protected LocalizableString GetCaptionRecordIdParameter() {
			return _captionRecordIdParameter;
		}

		#endregion

		#region Methods: Public

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteStartCollection(ParametersPropertyName);
			// Reading Parameters here builds the collection if it was never read or copied.
			Parameters.WriteMetaData(writer);
			writer.WriteFinishCollection();
			writer.WriteValue(EntitySchemaUIdPropertyName, EntitySchemaUId, Guid.Empty);
		}

		public override void WriteUIData(DataWriter writer) {
			base.WriteUIData(writer);
			writer.WriteValue("ShapeType", ProcessSchemaEditShapeType.Circle.ToString(), string.Empty);
		}
		
		public override void WriteUIPropertyData(DataWriter writer, string propertyName) {
			base.WriteUIPropertyData(writer, propertyName);
			if (propertyName == "ShapeType") {
				writer.WriteValue("ShapeType", ProcessSchemaEditShapeType.Circle.ToString(), string.Empty);
			}
		}

		public override object Clone() {
			return new ProcessSchemaEvent(this);
		}

		/// <summary>
		/// Empty hook.
		/// </summary>
		public virtual void SynchronizeParameters() {
		}

		public ProcessSchemaParameterCollection ForceGetParameters() {
			// New parameters created by FillParameters go into this returned collection, not into
			// Parameters. The parent schema falls back to ParentMetaSchema when ProcessSchema is
			// null.
			var parameters = new ProcessSchemaParameterCollection {
				ParentMetaSchema = ProcessSchema ?? (MetaSchema)ParentMetaSchema
			};
			parameters.AddRange(Parameters);
			FillParameters(parameters);
			return parameters;
		}

		#endregion

	}
	#endregion
}
