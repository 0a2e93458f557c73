namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.Factories;
	using DesignMode;

	// The JC1 and JC2 meta names declared here must match the private constants below.
	[MetaType("{0DE5FEAD-6D0B-45F2-9879-4A91CE31D8A4}")]
	#region Properties of the EmbeddedProcessSchema class

	[DesignModeProperty(Name = "Caption", IsRequired = false)]
	[DesignModeProperty(Name = "SerializeToDB", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "SerializeToMemory", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "Tag", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "Enabled", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "Version", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "IsLogging", UsageType = DesignModeUsageType.None, DefValue = false)]
	[DesignModeProperty(Name = "IsDelivered", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "ConvertedMethodsSchemaUIdList", MetaPropertyName = "JC1",
		UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "UserDefinedCode", MetaPropertyName = "JC2",
		UsageType = DesignModeUsageType.None)]

	#endregion

	/// <summary>
	/// Stores meta-information about the event process of the embedded process.
	/// </summary>
	public class EmbeddedProcessSchema : ProcessSchema
	{

		#region Constants: Private

		private const string ConvertedMethodsSchemaUIdListPropertyName = "JC1";
		private const string UserDefinedCodePropertyName = "JC2";
		#endregion

		#region Fields: Private

		private bool _isParentSchemaInitialized;

		private ProcessSchema _parentSchema;

		/// <summary>
		/// Contains user defined code.
		/// </summary>
		private string _userDefinedCode;
		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="EmbeddedProcessSchema"/> class.
		/// </summary>
		/// <param name="processSchemaManager">process schema manager.</param>
		public EmbeddedProcessSchema(ProcessSchemaManager processSchemaManager) : base(processSchemaManager)
		{}

		/// <summary>
		/// Initializes a new instance of the <see cref="EmbeddedProcessSchema"/> class.
		/// </summary>
		/// <param name="processSchemaManager">process schema manager.</param>
		/// <param name="ownerSchema">owner entity schema.</param>
		public EmbeddedProcessSchema(ProcessSchemaManager processSchemaManager, ProcessBasedSchema ownerSchema)
				: this(processSchemaManager) {
			OwnerSchema = ownerSchema;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EmbeddedProcessSchema"/> class.
		/// </summary>
		/// <param name="source">source embedded process schema.</param>
		public EmbeddedProcessSchema(EmbeddedProcessSchema source)
				: base(source) {
			// The UId list is copied so the clone can change it without affecting the source.
			ConvertedMethodsSchemaUIdList = new GuidMetaItemCollection(source.ConvertedMethodsSchemaUIdList);
			_userDefinedCode = source._userDefinedCode;
		}
		#endregion

		#region Properties: Internal

		/// <summary>
		/// Indicates whether element contains user code.
		/// </summary>
		internal bool HasUserDefinedCode => ConvertedMethodsSchemaUIdList.Contains(OwnerSchema.RealUId);

		#endregion

		#region Properties: Public

		[MetaTypeProperty("{64a2bf06-5f67-4f32-8093-2907f43af6de}")]
		public GuidMetaItemCollection ConvertedMethodsSchemaUIdList { get; } = new GuidMetaItemCollection();

		[MetaTypeProperty("{2CC8DD97-3C3A-4AD3-9C50-41DE5BF224B6}", DefValue = false, IsExtraProperty = false)]
		public override bool Enabled => true;

		/// <summary>
		/// Resolved lazily once; the cached result is kept even if OwnerSchema changes later.
		/// </summary>
		public override ProcessSchema ParentSchema {
			get {
				if (!_isParentSchemaInitialized) {
					Guid emptyUId = Guid.Empty;
					// With no explicit parent UId the owner's parent events schema is used; when
					// the owner's parent is null the default below applies.
					if (emptyUId.Equals(ParentSchemaUId)) {
						if (OwnerSchema != null) {
							_parentSchema = OwnerSchema.ParentProcessBasedSchema?.EventsProcessSchema;
						}
					} else if (_parentSchema == null && OwnerSchema != null && OwnerSchema.ParentProcessBasedSchema != null) {
						_parentSchema = OwnerSchema.ParentProcessBasedSchema.EventsProcessSchema;
					}

					// Falls back to the manager's default embedded schema, so the getter never
					// returns null.
					if (_parentSchema == null) {
						_parentSchema = ProcessSchemaManager.DefEmbeddedProcessSchema;
					}
					_isParentSchemaInitialized = true;
				}
				return _parentSchema;
			}
			set {
				// Setting the parent keeps ParentSchemaUId in step and disables lazy resolution.
				ParentSchemaUId = value == null
					? Guid.Empty
					: value.UId;
				_parentSchema = value;
				_isParentSchemaInitialized = true;
			}
		}

		/// <summary>
		/// Indicates whether the element state
		/// should be stored in the database.
		/// </summary>
		public override bool SerializeToDB => false;

		/// <summary>
		/// Indicates whether the element state
		/// should be stored in the memory.
		/// </summary>
		public override bool SerializeToMemory => true;

		/// <inheritdoc />
		public override bool IsLogging => false;

		/// <summary>
		/// Follows the owner; with no owner the schema does not extend its parent.
		/// </summary>
		public override bool ExtendParent => OwnerSchema?.ExtendParent ?? false;

		/// <summary>
		/// Gets the user code.
		/// </summary>
		[MetaTypeProperty("{a0b20316-52dc-4731-9156-71e890013012}")]
		public string UserDefinedCode {
			// A null cache triggers a load from stored content, which is then cached; an empty
			// string is cached and returned as is.
			get => _userDefinedCode ?? GetUserDefinedCode();
			set {
				_userDefinedCode = value;
				// Assigning code registers the owner in the converted list, which turns
				// HasUserDefinedCode on.
				ConvertedMethodsSchemaUIdList.AddIfNotExists(OwnerSchema.RealUId);
			}
		}

		#endregion

		#region Methods: Private

		private MetaItem ContainsElementByName(string name) {
			// Matches by substring, not equality, so "Item1" is found inside "Item12" too.
			MetaItem itemContainsName = BaseElements.FirstOrDefault(baseElement => baseElement.Name.Contains(name));
			if (itemContainsName == null) {
				itemContainsName = Methods.FirstOrDefault(method => method.Name.Contains(name));
			}
			if (itemContainsName == null) {
				itemContainsName = LocalizableStrings.FirstOrDefault(lczString => lczString.Name.Contains(name));
			}
			return itemContainsName;
		}

		/// <summary>
		/// Without user code the result is empty and nothing is cached.
		/// </summary>
		private string GetUserDefinedCode(bool cacheResult = true) {
			if (!HasUserDefinedCode) {
				return string.Empty;
			}
			var descriptor = CreateContentDescriptor();
			// Only hand-written content is read, generated parts are skipped.
			descriptor.SkipGeneratedContent = true;
			string result;
			using (Stream contentStream = EntitySchemaManager.DesignModeFactory.GetSchemaContentReader().ReadCs(descriptor )){
				// A missing content stream yields null, which is cached and so reloads on the next
				// read.
				result = (contentStream != null)
					? contentStream.GetContent()
					: null;
			}
			if (cacheResult) {
				_userDefinedCode = result;
			}
			return result;
		}

		private ItemDescriptor CreateContentDescriptor()
		{
			return Core.DesignMode.ItemDescriptor.GetFromSchema(OwnerSchema, SystemUserConnection);
		}
		#endregion

		#region Methods: Protected

		/// <summary>
		/// Assigns a schema for parent.
		/// </summary>
		/// <param name="parentSchema"><see cref="ProcessSchema"/> instance.</param>
		private protected override void InternalAssignParentSchema(ProcessSchema parentSchema) {
			base.InternalAssignParentSchema(parentSchema);
			// Only when extending an embedded parent are its converted UIds merged in, skipping
			// duplicates.
			if (ExtendParent) {
				if (!(parentSchema is EmbeddedProcessSchema embeddedProcessSchema)) {
					return;
				}

				foreach (GuidMetaItem schemaUId in embeddedProcessSchema.ConvertedMethodsSchemaUIdList) {
					ConvertedMethodsSchemaUIdList.AddIfNotExists(schemaUId.UId);
				}
			}
		}

		/// <summary>
		/// Initializing properties of the <see cref="ProcessSchema"/> class instance.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			Name = "EmbeddedProcess";
		}

		protected override void CompleteApplyingMetaDataValues() {
			base.CompleteApplyingMetaDataValues();
			// Parameters are synchronized only after all meta values are applied.
			SynchronizeParameters();
		}

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case ConvertedMethodsSchemaUIdListPropertyName: {
					// The list is nested one level, so the reader steps in and back out around it.
					reader.ReadInto();
					ConvertedMethodsSchemaUIdList.ReadMetaData(reader);
					reader.ReadOut();
					break;
				}
				case UserDefinedCodePropertyName: {
					_userDefinedCode = reader.GetStringValue();
					break;
				}
			}
		}

		#endregion

		#region Methods: Internal
		/// <summary>
		/// Saves user defined code.
		/// </summary>
		internal void SaveUserDefinedCode(Action<Action<ISchemaContentSaver>> savingAction) {
			if (!HasUserDefinedCode) {
				return;
			}
			string userDefinedCode = UserDefinedCode;
			savingAction(schemaContentSaver => {
				var descriptor = CreateContentDescriptor();
				// The code is captured before the action is handed to the caller.
				schemaContentSaver.SaveCs(descriptor, userDefinedCode.ToStream());
			});
			// Cleared to null, so later reads reload from storage.
			_userDefinedCode = null;
		}

		internal string ForceGetUserDefinedCode() {
			// Reads stored content without touching the cache.
			return GetUserDefinedCode(false);
		}

		internal IEnumerable<SchemaMethod> GetOwnMethods() {
			// Own methods are those declared here or overriding inherited ones.
			return Methods.Where(item => !item.IsInherited || item.IsOverride);
		}

		#endregion

		#region Methods: Public
		public override void SetUniqueNameAndCaptionForItem(IDesignItem item, DesignModeClassDescriptor classDescriptor, int index)
		{
			base.SetUniqueNameAndCaptionForItem(item, classDescriptor, index);
			// The UId suffix in "N" format (32 hex digits, no dashes) keeps names unique across
			// embedded schemas.
			item.Name = $"{item.Name}_{item.UId:N}";
		}

		/// <summary>
		/// Generate unique index for namePrefix
		/// </summary>
		/// <param name="namePrefix">prefix for generating index </param>
		/// <returns>unique index for namePrefix.</returns>
		public override int GenerateItemUniqueIndex(string namePrefix) {
            int result = 0;
            string name;
            // Starts at 1 and counts up until no element, method or string name contains the
            // candidate, e.g. "Task1", "Task2".
            do {
                result++;
				name = namePrefix + result.ToString(System.Globalization.CultureInfo.InvariantCulture);
			} while (ContainsElementByName(name) != null);
			return result;
		}

		/// <summary>
		/// Returns a copy of the current instance.
		/// </summary>
		/// <returns>Instance of the <see cref="EmbeddedProcessSchema"/> class.</returns>
		public override object Clone() {
			return new EmbeddedProcessSchema(this);
		}

		/// <summary>
		/// Writes to the output stream serialized instance of the object <see cref="EmbeddedProcessSchema"/>.
		/// </summary>
		/// <param name="writer">Results write provider.</param>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);

			ConvertedMethodsSchemaUIdList.WriteMetaData(ConvertedMethodsSchemaUIdListPropertyName, writer);
			// Reading UserDefinedCode here may load and cache the code from storage before it is
			// written.
			writer.WriteValue(UserDefinedCodePropertyName, UserDefinedCode, string.Empty);
		}

		#endregion
	}

}
