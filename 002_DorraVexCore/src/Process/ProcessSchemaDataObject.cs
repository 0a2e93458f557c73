namespace DorraVex.Core.Process
{
	#region Using Directives:

	using System;
	using DorraVex.Common;

	#endregion

	/// <summary>
	/// Process data object schema.
	/// </summary>
	[DesignModeClass(
		UsageType = DesignModeUsageType.Advanced,
		DefNamePrefix = "DataObject",
		DefCaptionPrefix = "")]
	public class ProcessSchemaDataObject : ProcessSchemaFlowNode, IParametrizedProcessSchemaElement,
		IProcessElementMetaInfo, IProcessParametersMetaInfo
	{
		#region Constants: Private

		/// <summary>
		/// IsCollection property name.
		/// </summary>
		private const string IsCollectionPropertyName = "BS1";

		/// <summary>
		/// Data state name meta-property name.
		/// </summary>
		private const string DataStateNamePropertyName = "BS3";

		/// <summary>
		/// Input argument list meta-property name.
		/// </summary>
		private const string ParametersPropertyName = "BS4";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Return type input parameters list schema.
		/// </summary>
		private ProcessSchemaParameterCollection _parameters;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes data object process schema.
		/// </summary>
		public ProcessSchemaDataObject() {
		}

		/// <summary>
		/// Creates a copy of the data object process schema.
		/// </summary>
		/// <param name="source">Data object schema.</param>
		public ProcessSchemaDataObject(ProcessSchemaDataObject source) : base(source) {
			// The parameter collection is copied only if the source has already created it;
			// otherwise the copy builds it lazily on first access.
			IsCollection = source.IsCollection;
			DataStateName = source.DataStateName;
			EntitySchemaUId = source.EntitySchemaUId;
			ProcessSchemaParameterCollection sourceParameters = source._parameters;
			if (sourceParameters != null) {
				// The source collection's parent is switched to the source element's parent schema
				// while it is copied, then put back, so the source comes out unchanged.
				IMetaSchema sourceParentMetaSchema = sourceParameters.ParentMetaSchema;
				sourceParameters.ParentMetaSchema = (MetaSchema)source.ParentMetaSchema;
				_parameters = new ProcessSchemaParameterCollection(sourceParameters);
				sourceParameters.ParentMetaSchema = (MetaSchema)sourceParentMetaSchema;
			}
		}

		/// <summary>
		/// Initializes data object process schema.
		/// </summary>
		public ProcessSchemaDataObject(ProcessSchema processSchema) : base(processSchema) {
			// This constructor always starts as a single object, not a collection.
			IsCollection = false;
		}

		/// <summary>
		/// Initializes data object process schema.
		/// </summary>
		/// <param name="processSchema">Process schema.</param>
		/// <param name="isCollection">Is collection.</param>
		public ProcessSchemaDataObject(ProcessSchema processSchema, bool isCollection)
			: base(processSchema) {
			IsCollection = isCollection;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets collection getting method.
		/// </summary>
		public bool IsCollection {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the data state name.
		/// </summary>
		public string DataStateName {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the input argument list.
		/// </summary>
		[MetaTypeProperty("{1B9E06D5-F06C-474B-99F8-89CB8EBAF9FD}")]
		public ProcessSchemaParameterCollection Parameters {
			get {
				// Created on first access with the owning process schema as parent, so reading
				// this property never returns null.
				if (_parameters == null) {
					_parameters = new ProcessSchemaParameterCollection() {
						ParentMetaSchema = ProcessSchema
					};
				}
				return _parameters;
			}
		}

		/// <summary>
		/// Gets or sets the entity schema identifier.
		/// </summary>
		public Guid EntitySchemaUId { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// <see cref="MetaItem.ApplyMetaDataValue"/>
		/// </summary>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			// The base class reads its own properties first, and names not matched here are
			// ignored.
			switch (reader.CurrentName) {
				case IsCollectionPropertyName: {
						IsCollection = reader.GetBoolValue();
						break;
					}
				case DataStateNamePropertyName: {
						DataStateName = reader.GetStringValue();
						break;
					}
				case ParametersPropertyName: {
						// The parameter list is nested, so the reader has to step into it before
						// reading and step back out afterwards.
						reader.ReadInto();
						Parameters.ReadMetaData(reader);
						reader.ReadOut();
						break;
					}
			}
		}

		/// <summary>
		/// <see cref="MetaItem.WriteMetaData"/>
		/// </summary>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// The third argument is taken to be the default value; IsCollection passes false and
			// DataStateName passes an empty string.
			writer.WriteValue(IsCollectionPropertyName, IsCollection, false);
			writer.WriteValue(DataStateNamePropertyName, DataStateName, string.Empty);
			writer.WriteStartCollection(ParametersPropertyName);
			Parameters.WriteMetaData(writer);
			writer.WriteFinishCollection();
		}

		/// <summary>
		/// Writes serialized meta-data for UI in to stream.
		/// </summary>
		public override void WriteUIData(DataWriter writer) {
			base.WriteUIData(writer);
			// The UI gets an edit type name derived from IsCollection, not the flag itself.
			writer.WriteValue("DataObjectType", (IsCollection ? ProcessSchemaEditDataObjectType.ObjectCollection.ToString() :
				ProcessSchemaEditDataObjectType.ObjectType.ToString()));
		}

		/// <summary>
		/// Writes serialized meta-data for UI in to stream.
		/// </summary>
		public override void WriteUIPropertyData(DataWriter writer, string propertyName) {
			base.WriteUIPropertyData(writer, propertyName);
			if (propertyName == "DataObjectType") {
				writer.WriteValue("DataObjectType", (IsCollection ? ProcessSchemaEditDataObjectType.ObjectCollection.ToString() :
					ProcessSchemaEditDataObjectType.ObjectType.ToString()));
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns copy of <see cref="ProcessSchemaDataObject"/>.
		/// </summary>
		/// <returns>Copy of <see cref="ProcessSchemaDataObject"/>.</returns>
		public override object Clone() {
			return new ProcessSchemaDataObject(this);
		}

		/// <summary>
		/// Synchronizes list of parameters with linked entity schema.
		/// </summary>
		public virtual void SynchronizeParameters() {
		}

		/// <summary>
		/// Force load parameters.
		/// </summary>
		public ProcessSchemaParameterCollection ForceGetParameters() {
			// Reading Parameters creates the collection if it does not exist yet.
			return Parameters;
		}

		#endregion
	}
}
