namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core.CodeGeneration;

	#region Class: SchemaMethod

	/// <summary>
	/// Method of a schema: its C# body, result type, arguments and references.
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", DefNamePrefix = "Method")]
	[DesignModeProperty(Name = "Name", UsageType = DesignModeUsageType.General, IsRequired = true)]
	[DesignModeProperty(Name = "Body", UsageType = DesignModeUsageType.None, MetaPropertyName = BodyPropertyName)]
	[DesignModeProperty(Name = "ResultValueTypeName", UsageType = DesignModeUsageType.General,
		MetaPropertyName = ResultValueTypeNamePropertyName)]
	[DesignModeProperty(Name = "IsOverride", UsageType = DesignModeUsageType.None,
		MetaPropertyName = IsOverridePropertyName)]
	[DesignModeProperty(Name = "IsCustom", UsageType = DesignModeUsageType.None,
		MetaPropertyName = IsCustomPropertyName)]
	[DesignModeProperty(Name = "UseFlowEngineScriptVersion", UsageType = DesignModeUsageType.General,
		MetaPropertyName = UseFlowEngineScriptVersionPropertyName)]
	[DesignModeProperty(Name = "Arguments", UsageType = DesignModeUsageType.None,
		MetaPropertyName = ArgumentsPropertyName)]
	[DesignModeProperty(Name = "References", UsageType = DesignModeUsageType.None,
		MetaPropertyName = ReferencesPropertyName)]
	public class SchemaMethod : MetaItem, IDesignItem, ISchemaMethod
	{

		#region Constants: Private

		/// <summary>
		/// These keys must match the MetaPropertyName values in the class attributes.
		/// </summary>
		private const string BodyPropertyName = "AB1";
		private const string ResultValueTypeNamePropertyName = "AB2";
		private const string IsOverridePropertyName = "AB3";
		private const string IsCustomPropertyName = "AB4";
		private const string UseFlowEngineScriptVersionPropertyName = "AB5";
		private const string ArgumentsPropertyName = "AB6";
		private const string ReferencesPropertyName = "AB7";

		#endregion

		#region Fields: Private

		private LocalizableString _caption;
		private bool _isIsInheritedInitialized;
		private bool _isInherited;
		private SchemaMethodArgumentCollection _arguments;
		private CodeCompilerReferenceCollection _references;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="SchemaMethod"/> class.
		/// </summary>
		public SchemaMethod() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SchemaMethod"/> class as a copy of the source.
		/// </summary>
		/// <param name="source">Source schema method.</param>
		public SchemaMethod(SchemaMethod source) : base(source) {
			Caption = new LocalizableString(source.Caption);
			Body = source.Body;
			ResultValueTypeName = source.ResultValueTypeName;
			IsOverride = source.IsOverride;
			IsCustom = source.IsCustom;
			UseFlowEngineScriptVersion = source.UseFlowEngineScriptVersion;
			_arguments = new SchemaMethodArgumentCollection(source.Arguments);
			_references = new CodeCompilerReferenceCollection(source.References);
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets identifier.
		/// </summary>
		public string ID { get; set; }

		/// <summary>
		/// Gets or sets caption value.
		/// </summary>
		public LocalizableString Caption {
			get => _caption ?? (_caption = new LocalizableString());
			set => _caption = value;
		}

		/// <summary>
		/// Gets or sets the C# body of the method.
		/// </summary>
		public string Body { get; set; }

		/// <summary>
		/// Sets the archived byte array which contains the C# body of the method.
		/// </summary>
		public byte[] ZipBody {
			set => Body = Encoding.UTF8.GetString(new CompressionUtilities().UnZip(value));
		}

		/// <summary>
		/// Gets or sets the name of the result type; empty for void.
		/// </summary>
		public string ResultValueTypeName { get; set; }

		/// <summary>
		/// Gets or sets a flag that indicates whether the method overrides the parent schema's one.
		/// </summary>
		public bool IsOverride { get; set; }

		/// <summary>
		/// Gets or sets a flag that indicates whether the body holds the whole method text.
		/// </summary>
		public bool IsCustom { get; set; }

		/// <summary>
		/// Gets or sets whether the method uses the flow engine script version.
		/// </summary>
		public bool UseFlowEngineScriptVersion { get; set; }

		/// <summary>
		/// Gets or sets the flag that indicates whether the method is used by the schema designers.
		/// </summary>
		public bool IsDesignMode { get; set; }

		/// <summary>
		/// Gets or sets owner schema.
		/// </summary>
		public IMetaSchema ParentSchema { get; set; }

		/// <summary>
		/// Gets if the method belongs to the parent schema. The result is cached once a parent schema is set.
		/// </summary>
		public bool IsInherited {
			get {
				if (_isIsInheritedInitialized) {
					return _isInherited;
				}
				if (ParentMetaSchema == null) {
					return false;
				}
				_isInherited = !CreatedInSchemaUId.Equals(ParentMetaSchema.UId);
				_isIsInheritedInitialized = true;
				return _isInherited;
			}
			set {
				_isInherited = value;
				_isIsInheritedInitialized = true;
			}
		}

		/// <summary>
		/// Gets the arguments of the method.
		/// </summary>
		public SchemaMethodArgumentCollection Arguments =>
			_arguments ?? (_arguments = new SchemaMethodArgumentCollection());

		/// <summary>
		/// Gets the assembly references of the method.
		/// </summary>
		public CodeCompilerReferenceCollection References =>
			_references ?? (_references = new CodeCompilerReferenceCollection());

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case BodyPropertyName:
					Body = reader.GetStringValue();
					break;
				case ResultValueTypeNamePropertyName:
					ResultValueTypeName = reader.GetStringValue();
					break;
				case IsOverridePropertyName:
					IsOverride = reader.GetBoolValue();
					break;
				case IsCustomPropertyName:
					IsCustom = reader.GetBoolValue();
					break;
				case UseFlowEngineScriptVersionPropertyName:
					UseFlowEngineScriptVersion = reader.GetBoolValue();
					break;
				case ArgumentsPropertyName:
					reader.ReadInto();
					Arguments.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case ReferencesPropertyName:
					reader.ReadInto();
					References.ReadMetaData(reader);
					reader.ReadOut();
					break;
			}
		}

		#endregion

		#region Methods: Internal

		internal void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName,
				string resourceGroupName, bool resetCachedValues = false) {
			Caption.SetResourceInfo(storage, resourceManagerName,
				StringUtilities.ConcatIfNotEmpty(resourceGroupName, "Caption", "."), resetCachedValues);
			Arguments.InitializeLocalizableValues(storage, resourceManagerName,
				StringUtilities.ConcatIfNotEmpty(resourceGroupName, "Arguments", "."));
		}

		internal void GetLocalizableValues(ICollection<LocalizableValue> values) {
			values.Add(Caption);
			Arguments.GetLocalizableValues(values);
		}

		internal void LoadLocalizableValues(IEnumerable<CultureInfo> culturesInfo) {
			Caption.LoadCultureValues(culturesInfo);
			Arguments.LoadLocalizableValues();
		}

		internal void GetMetaItems(ICollection<IMetaItem> metaItems) {
			metaItems.Add(this);
			Arguments.GetMetaItems(metaItems);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Writes object data to the storage.
		/// </summary>
		/// <param name="writer">Data writer.</param>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(BodyPropertyName, Body, string.Empty);
			writer.WriteValue(ResultValueTypeNamePropertyName, ResultValueTypeName, string.Empty);
			writer.WriteValue(IsOverridePropertyName, IsOverride, false);
			writer.WriteValue(IsCustomPropertyName, IsCustom, false);
			writer.WriteValue(UseFlowEngineScriptVersionPropertyName, UseFlowEngineScriptVersion, false);
			if (Arguments.Count > 0) {
				Arguments.WriteMetaData(ArgumentsPropertyName, writer);
			}
			if (References.Count > 0) {
				writer.WriteStartCollection(ReferencesPropertyName);
				References.WriteMetaData(writer);
				writer.WriteFinishCollection();
			}
		}

		/// <summary>
		/// Returns the argument with the unique identifier, or null.
		/// </summary>
		/// <param name="uid">Unique identifier of the argument.</param>
		public MetaItem FindItemByUId(Guid uid) {
			return Arguments.FindByUId(uid);
		}

		public override object Clone() {
			return new SchemaMethod(this);
		}

		#endregion

	}

	#endregion

}
