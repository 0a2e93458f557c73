/*
 * Describes a process user task schema: its design-mode properties, images, group caption, execute
 * body and flags, and how they move to and from schema metadata. ApplyMetaDataValue matches each
 * incoming value by its short property key, and WriteMetaData writes the same keys, each paired
 * with a default value. CompleteApplyingMetaDataValues then finishes loading by wiring parameters
 * and loading localizable values. The parent schema and the user-defined code are loaded on first
 * read and cached, and their setters reset those caches. Creating task instances and synchronizing
 * parameters are handed to InstanceFactory, which must be set before those methods are called.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;
	using System.Collections.Generic;
	using System.Text;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Common;
	using DorraVex.Core.Packages;
	using DorraVex.Core.Process;
	using DorraVex.Core.Factories;
	using DorraVex.Core.Entities;
	using DorraVex.Core.DesignMode;

	/// <exclude />
	[MetaType("{40BDA81D-0238-46f2-90C8-3C23B5540820}")]
	[DesignModeGroup(Name = "General", Position = 1)]
	[DesignModeGroup(Name = "Appearance", Position = 2)]
	[DesignModeGroup(Name = "Behaviour", Position = 3)]
	[DesignModeProperty(Name = "Caption", Position = 1, Group = "General",
		ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "Name", Position = 2, IsRequired = true, Group = "General")]
	[DesignModeProperty(Name = "Description", Position = 3, Group = "General")]
	[DesignModeProperty(Name = "UsageType", Position = 4, IsRequired = true, Group = "General",
		MetaPropertyName = UsageTypePropertyName, UsageType = DesignModeUsageType.Advanced)]
	[DesignModeProperty(Name = "ParametersEditPageSchemaUId", Position = 1, Group = "Appearance",
		MetaPropertyName = ParametersEditPageSchemaUIdPropertyName)]
	[DesignModeProperty(Name = "ParametersEditPageSchemaV2UId", Position = 2, Group = "Appearance",
		ValuesProvider = "ClientUnitSchemaProvider", MetaPropertyName = ParametersEditPageSchemaV2UIdPropertyName)]
	[DesignModeProperty(Name = "DcmParametersEditPageSchemaV2UId", Position = 3, Group = "Appearance",
		ValuesProvider = "ClientUnitSchemaProvider", MetaPropertyName = DcmParametersEditPageSchemaV2UIdPropertyName)]
	[DesignModeProperty(Name = "SmallImage", Group = "Appearance", Position = 4, FormatType = DesignModePropertyScriptFormatType.SetMethod,
		ClientScriptFormat = "{0}.setImage({1});", Editor = "xtype=fileuploadedit")]
	[DesignModeProperty(Name = "LargeImage", Group = "Appearance", Position = 5, FormatType = DesignModePropertyScriptFormatType.SetMethod,
		ClientScriptFormat = "{0}.setImage({1});", Editor = "xtype=fileuploadedit")]
	[DesignModeProperty(Name = "SmallSvgImage", Group = "Appearance", Position = 6, FormatType = DesignModePropertyScriptFormatType.SetMethod,
		ClientScriptFormat = "{0}.setImage({1});", Editor = "xtype=fileuploadedit")]
	[DesignModeProperty(Name = "LargeSvgImage", Group = "Appearance", Position = 7, FormatType = DesignModePropertyScriptFormatType.SetMethod,
		ClientScriptFormat = "{0}.setImage({1});", Editor = "xtype=fileuploadedit")]
	[DesignModeProperty(Name = "TitleSvgImage", Group = "Appearance", Position = 8, FormatType = DesignModePropertyScriptFormatType.SetMethod,
		ClientScriptFormat = "{0}.setImage({1});", Editor = "xtype=fileuploadedit")]
	[DesignModeProperty(Name = "MainLargeImage", Group = "Appearance", Position = 9, FormatType = DesignModePropertyScriptFormatType.SetMethod,
		ClientScriptFormat = "{0}.setImage({1});", Editor = "xtype=fileuploadedit")]
	[DesignModeProperty(Name = "DcmSmallSvgImage", Group = "Appearance", Position = 10, FormatType = DesignModePropertyScriptFormatType.SetMethod,
		ClientScriptFormat = "{0}.setImage({1});", Editor = "xtype=fileuploadedit")]
	[DesignModeProperty(Name = "NotificationImage", Group = "Appearance", Position = 11, FormatType = DesignModePropertyScriptFormatType.SetMethod,
		ClientScriptFormat = "{0}.setImage({1});", Editor = "xtype=fileuploadedit")]
	[DesignModeProperty(Name = "Color", Group = "Appearance", Position = 12, MetaPropertyName = ColorPropertyName)]
	[DesignModeProperty(Name = "Group", Position = 2, Group = "Appearance", UsageType = DesignModeUsageType.None,
		ValuesProvider = "LocalizableStringProvider", Editor = "xtype=localizabletextedit")]
	[DesignModeProperty(Name = "ExecuteBody", Editor = "xtype=memoedit;height=440;margin=1;isScriptEditor=true;", MetaPropertyName = ExecuteBodyPropertyName,
		Group = "Behaviour", Position = 1)]
	[DesignModeProperty(Name = "SerializeToDB", UsageType = DesignModeUsageType.General, MetaPropertyName = SerializeToDBPropertyName,
		Group = "Behaviour", Position = 2)]
	[DesignModeProperty(Name = "IsUserTask", UsageType = DesignModeUsageType.General, MetaPropertyName = IsUserTaskPropertyName,
		Group = "Behaviour", Position = 3)]
	[DesignModeProperty(Name = "EnableCustomEventHandlers", UsageType = DesignModeUsageType.General, MetaPropertyName = EnableCustomEventHandlersPropertyName,
		Group = "Behaviour", Position = 4)]
	[DesignModeProperty(Name = "EntitySchemaUId", MetaPropertyName = EntitySchemaUIdPropertyName,
		UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "ExtendParent", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "IsPartial", Group = "Behaviour", UsageType = DesignModeUsageType.Advanced, Position = 11, MetaPropertyName = IsPartialPropertyName)]
	[DesignModeProperty(Name = "UserDefinedCode", MetaPropertyName = UserDefinedCodePropertyName, UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "HasUserDefinedCode", MetaPropertyName = HasUserDefinedCodePropertyName, UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "IsInteractive", MetaPropertyName = IsInteractivePropertyName, UsageType = DesignModeUsageType.None)]

	public class ProcessUserTaskSchema : BaseProcessUserTaskSchema, ISchemaManagerSchema<ProcessUserTaskSchema>
	{

		#region Constants: Private

		// These keys are used both by ApplyMetaDataValue when reading and by WriteMetaData when
		// writing. Renaming one means metadata stored under the old key no longer matches any case
		// when it is read back.
		private const string ExecuteBodyPropertyName = "FK1";

		private const string UsageTypePropertyName = "FK2";

		private const string ParametersEditPageSchemaUIdPropertyName = "FK3";

		private const string SerializeToDBPropertyName = "FK4";

		private const string EntitySchemaUIdPropertyName = "FK5";

		private const string EnableCustomEventHandlersPropertyName = "FK6";

		private const string IsUserTaskPropertyName = "FK7";

		// Initial value of ExecuteBody, and also of _defaultExecuteBody, which WriteMetaData
		// passes as the default for that key.
		private const string ExecuteBodyDefaultValue = "return true;";

		private const string ParametersEditPageSchemaV2UIdPropertyName = "FK11";

		private const string ColorPropertyName = "FK12";

		private const string IsPartialPropertyName = "FK13";

		// Returned by the Color getter whenever the stored color is null or empty.
		private const string ColorDefaultValue = "#839DC3";

		private const string DcmParametersEditPageSchemaV2UIdPropertyName = "FK14";

		private const string UserDefinedCodePropertyName = "FK15";

		private const string HasUserDefinedCodePropertyName = "FK16";

		private const string IsInteractivePropertyName = "FK17";

		#endregion

		#region Fields: Private

		// Created on first use through the Compressor property; only ZipExecuteBody needs it.
		private CompressionUtilities _compressor;
		// The UId is the source of truth for the parent; the next two fields cache the schema
		// resolved from it.
		private Guid _parentSchemaUId;
		// Separates "not looked up yet" from "looked up and got null", so a failed lookup is not
		// repeated on every read.
		private bool _isParentSchemaInitialized;
		private ProcessUserTaskSchema _parentSchema;
		// These localizable fields stay null until a getter or setter first touches them. The copy
		// constructor relies on that to tell which values were ever set.
		private LocalizableString _group;
		private LocalizableImage _smallImage;
		private LocalizableImage _largeImage;
		private LocalizableImage _notificationImage;
		private LocalizableImage _largeSvgImage;
		private LocalizableImage _smallSvgImage;
		private LocalizableImage _titleSvgImage;
		private LocalizableImage _mainLargeImage;
		private LocalizableImage _dcmSmallSvgImage;
		private string _color;
		// Null means the code has not been read yet. The UserDefinedCode getter then goes to
		// storage.
		private string _userDefinedCode;

		#endregion

		#region Fields: Protected

		// Passed to the writer as the default for ExecuteBody. It is protected so derived schemas
		// can change which body counts as the default.
		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields",
			Justification = "Meets the specification: Query performance optimization")]
		protected string _defaultExecuteBody = ExecuteBodyDefaultValue;

		// Passed to the writer as the default for UsageType.
		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields",
			Justification = "Meets the specification: Query performance optimization")]
		protected ProcessSchemaUsageType _defaultUsageType = ProcessSchemaUsageType.Advanced;

		#endregion

		#region Constructors: Public

		// The manager given here is also what Manager returns, and it is used for parent lookups
		// and for reading content.
		public ProcessUserTaskSchema(ProcessUserTaskSchemaManager processUserTaskSchemaManager) : base(processUserTaskSchemaManager) {
			ProcessUserTaskSchemaManager = processUserTaskSchemaManager;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="source">Source item <see cref="ProcessUserTaskSchema" />.</param>
		public ProcessUserTaskSchema(ProcessUserTaskSchema source) : base(source) {
			// Only the parent UId is copied, not the cached parent schema.
			// _isParentSchemaInitialized stays false, so the copy resolves its own parent on first
			// access.
			ProcessUserTaskSchemaManager = source.ProcessUserTaskSchemaManager;
			_parentSchemaUId = source._parentSchemaUId;
			ParametersEditPageSchemaUId = source.ParametersEditPageSchemaUId;
			ParametersEditPageSchemaV2UId = source.ParametersEditPageSchemaV2UId;
			DcmParametersEditPageSchemaV2UId = source.DcmParametersEditPageSchemaV2UId;
			// Backing fields are checked instead of the properties, because the getters would
			// create empty values. Only values the source actually holds are passed to a new
			// instance in the copy.
			if (source._group != null) {
				Group = new LocalizableString(source.Group);
			}
			if (source._smallSvgImage != null) {
				SmallSvgImage = new LocalizableImage(source.SmallSvgImage);
			}
			if (source._largeSvgImage != null) {
				LargeSvgImage = new LocalizableImage(source.LargeSvgImage);
			}
			if (source._titleSvgImage != null) {
				TitleSvgImage = new LocalizableImage(source.TitleSvgImage);
			}
			if (source._dcmSmallSvgImage != null) {
				DcmSmallSvgImage = new LocalizableImage(source.DcmSmallSvgImage);
			}
			if (source._smallImage != null) {
				SmallImage = new LocalizableImage(source.SmallImage);
			}
			if (source._largeImage != null) {
				LargeImage = new LocalizableImage(source.LargeImage);
			}
			if (source._mainLargeImage != null) {
				MainLargeImage = new LocalizableImage(source.MainLargeImage);
			}
			if (source._notificationImage != null) {
				NotificationImage = new LocalizableImage(source.NotificationImage);
			}
			// The getter never returns empty. For example, a source whose _color is null gives the
			// copy an explicit "#839DC3".
			Color = source.Color;
			ExecuteBody = source.ExecuteBody;
			SerializeToDB = source.SerializeToDB;
			IsUserTask = source.IsUserTask;
			EnableCustomEventHandlers = source.EnableCustomEventHandlers;
			IsPartial = source.IsPartial;
			// UserDefinedCode is not copied. The copy's cache starts null, so its first read loads
			// content through the copy's own content descriptor.
			HasUserDefinedCode = source.HasUserDefinedCode;
			UsageType = source.UsageType;
			EntitySchemaUId = source.EntitySchemaUId;
			IsInteractive = source.IsInteractive;
			// All state has been taken from the source, so the copy is marked initialized right
			// away.
			IsInitialized = true;
		}

		#endregion
		
		#region Properties: Private

		// Lazily creates the compression helper and then reuses it.
		private CompressionUtilities Compressor => _compressor ?? (_compressor = new CompressionUtilities());

		#endregion

		#region Properties: Internal

		// Every method in the InstanceFactory region dereferences this. If it is unset, they throw
		// NullReferenceException.
		internal IProcessUserTaskInstanceFactory InstanceFactory { get; set; }

		#endregion

		#region Properties: Public

		// Returns a new Guid object on each call, always with the same value. InitializeProperties
		// assigns it as UId.
		public static Guid BaseSchemaUId => new Guid("{0C164723-AFDF-4cc4-ABF9-5B5ECCE2836B}");

		public override IManager Manager => ProcessUserTaskSchemaManager;

		public ProcessUserTaskSchemaManager ProcessUserTaskSchemaManager { get; }

		// Setting the UId drops the cached parent, so the next ParentSchema read looks up the new
		// UId.
		public Guid ParentSchemaUId {
			get {
				return _parentSchemaUId;
			}
			set {
				_parentSchemaUId = value;
				_parentSchema = null;
				_isParentSchemaInitialized = false;
			}
		}

		// On the first read, the getter finds the parent among the manager's instances, or in
		// metadata when this schema was itself deserialized from metadata. The result is then
		// cached even if it is null. Setting null stores Guid.Empty as the UId and caches null as
		// resolved.
		public ProcessUserTaskSchema ParentSchema {
			get {
				if (_isParentSchemaInitialized) {
					return _parentSchema;
				}
				if (!IsDeserializedFromMetaData) {
					_parentSchema = ProcessUserTaskSchemaManager.FindInstanceByUId(ParentSchemaUId);
				} else {
					ISchemaManagerItem<ProcessUserTaskSchema> schemaItem = ProcessUserTaskSchemaManager.GetItemFromMetaData(ParentSchemaUId, SystemUserConnection);
					_parentSchema = schemaItem != null ? schemaItem.Instance : null;
				}
				_isParentSchemaInitialized = true;
				return _parentSchema;
			}
			set {
				_parentSchemaUId = value != null ? value.UId : Guid.Empty;
				_parentSchema = value;
				_isParentSchemaInitialized = true;
			}
		}

		// Write-only. The bytes are unzipped, decoded as UTF-8 and the result replaces
		// ExecuteBody.
		public byte[] ZipExecuteBody {
			set {
				ExecuteBody = Encoding.UTF8.GetString(Compressor.UnZip(value));
			}
		}

		[MetaTypeProperty("{0D0C5378-DD20-414A-83C0-F2C29DDDE880}")]
		public string ExecuteBody { get; set; } = ExecuteBodyDefaultValue;

		[MetaTypeProperty("{1DA394F3-1AEC-444F-AA79-B7689E75FB75}")]
		public ProcessSchemaUsageType UsageType { get; set; } = ProcessSchemaUsageType.Advanced;

		[MetaTypeProperty("{193C2663-9501-43dd-B48B-21BF4101BC39}")]
		public Guid ParametersEditPageSchemaUId { get; set; }

		[MetaTypeProperty("{D79E4F12-03E2-4063-8FE8-62C2A8AE7A76}")]
		public Guid ParametersEditPageSchemaV2UId { get; set; }

		[MetaTypeProperty("{B8A32C96-579B-48B6-A530-75ADE8066C35}")]
		public Guid DcmParametersEditPageSchemaV2UId { get; set; }

		// The getter creates an empty string on first read. The setter passes the current value
		// and the new one to LocalizableString.Merge instead of simply replacing the field.
		[MetaTypeProperty("{8BEA70C6-FA50-427B-BC94-1BB8CFFE2B76}")]
		public LocalizableString Group {
			get {
				return _group ?? (_group = new LocalizableString());
			}
			set {
				_group = LocalizableString.Merge(_group, value);
			}
		}

		[MetaTypeProperty("{33454AD9-9D47-4FC5-BB36-9C4287584E6C}")]
		public bool SerializeToDB { get; set; }

		[MetaTypeProperty("{8887FB96-81AB-40CD-A990-52CC64501662}")]
		public bool IsUserTask { get; set; }

		[MetaTypeProperty("{F48823CB-2860-4621-B045-1C388226359A}")]
		public bool HasUserDefinedCode { get; set; }

		[MetaTypeProperty("{9D26E698-8C31-4DBE-B5AF-4F6C07AABC61}")]
		public virtual Guid EntitySchemaUId { get; set; }

		// Like the other image properties, this is created empty on first read, while the setter
		// replaces the field outright, including with null.
		public LocalizableImage SmallImage {
			get {
				return _smallImage ?? (_smallImage = new LocalizableImage());
			}
			set {
				_smallImage = value;
			}
		}

		public LocalizableImage LargeImage {
			get {
				return _largeImage ?? (_largeImage = new LocalizableImage());
			}
			set {
				_largeImage = value;
			}
		}

		public LocalizableImage NotificationImage {
			get {
				return _notificationImage ?? (_notificationImage = new LocalizableImage());
			}
			set {
				_notificationImage = value;
			}
		}

		public LocalizableImage LargeSvgImage {
			get {
				return _largeSvgImage ?? (_largeSvgImage = new LocalizableImage());
			}
			set {
				_largeSvgImage = value;
			}
		}

		public LocalizableImage SmallSvgImage {
			get {
				return _smallSvgImage ?? (_smallSvgImage = new LocalizableImage());
			}
			set {
				_smallSvgImage = value;
			}
		}

		public LocalizableImage TitleSvgImage {
			get {
				return _titleSvgImage ?? (_titleSvgImage = new LocalizableImage());
			}
			set {
				_titleSvgImage = value;
			}
		}

		public LocalizableImage MainLargeImage {
			get {
				return _mainLargeImage ?? (_mainLargeImage = new LocalizableImage());
			}
			set {
				_mainLargeImage = value;
			}
		}

		public LocalizableImage DcmSmallSvgImage {
			get {
				return _dcmSmallSvgImage ?? (_dcmSmallSvgImage = new LocalizableImage());
			}
			set {
				_dcmSmallSvgImage = value;
			}
		}

		// Reading never yields null or empty; the default color fills in. Setting null or "" makes
		// the getter fall back to ColorDefaultValue again.
		[MetaTypeProperty("{FA56FEA0-CC8D-42DD-A586-5A8B3C60E1D8}")]
		public string Color {
			get {
				return _color.IsNotNullOrEmpty() ? _color : ColorDefaultValue;
			}
			set {
				_color = value;
			}
		}

		// Defaults to true, which matches both the attribute's DefValue and the default that
		// WriteMetaData passes.
		[MetaTypeProperty("{75901F80-23AF-4095-9292-430801AA496E}", IsExtraProperty = true, DefValue = true)]
		public bool IsInteractive { get; set; } = true;

		[MetaTypeProperty("{BF52EACD-90FC-4C7A-8F76-742FF9A03CB0}")]
		public bool EnableCustomEventHandlers { get; set; }

		[MetaTypeProperty("{3115447E-ADDC-4076-AD4F-9BEBEB4D30E9}")]
		public bool IsPartial { get; set; }

		// The getter returns the cached code or reads it from storage. When HasUserDefinedCode is
		// false, ReadUserDefinedCode returns "" without caching it, so turning the flag on later
		// makes the next read go to storage.
		[MetaTypeProperty("{F0238E3F-2BD4-46D3-BC56-20F505353544}")]
		public string UserDefinedCode { 
			get => _userDefinedCode ?? ReadUserDefinedCode();
			set => _userDefinedCode = value;
		}

		#endregion
		
		#region Methods: Private

		// Both reading and saving user code build their descriptor here, so both address the same
		// content for this schema.
		private ItemDescriptor CreateContentDescriptor() {
			return ItemDescriptor.GetFromSchema(this, SystemUserConnection);
		}
		
		// Generated content is skipped, so only the user-written part is read. A null stream
		// yields null. With cacheResult true that null is stored, and because the getter treats
		// null as uncached, it reads storage again next time.
		private string ReadUserDefinedCode(bool cacheResult = true) {
			if (!HasUserDefinedCode) {
				return string.Empty;
			}
			var contentDescriptor = CreateContentDescriptor();
			contentDescriptor.SkipGeneratedContent = true;
			string content;
			using (Stream contentStream = ProcessUserTaskSchemaManager.DesignModeFactory.GetSchemaContentReader()
				.ReadCs(contentDescriptor)) {
				content = contentStream != null ? StreamUtilities.GetContent(contentStream) : null;
			}
			if (cacheResult) {
				_userDefinedCode = content;
			}
			return content;
		}

		#endregion

		#region Methods: Protected

		// Fills the image from the embedded "DorraVex.Core" resource only when it holds no value
		// yet, so a configured or localized image always takes precedence.
		private void LoadDefaultSvgImage(LocalizableImage image, string defResourceName) {
			if (image.HasValue) {
				return;
			}
			var defaultSvgImage = new LocalizableImage("DorraVex.Core", defResourceName);
			if (defaultSvgImage.HasValue) {
				image.Value = defaultSvgImage.Value;
			}
		}

		// Runs only when the image has no value and both resource names are set. It then loads the
		// image from Storage and assigns the loaded value.
		private void LoadLocalizableStringSvgImage(LocalizableImage image) {
			if (image.HasValue) {
				return;
			}
			string resManagerName = image.ResourceManagerName;
			string resItemName = image.ResourceItemName;
			if (resManagerName.IsNotNullOrEmpty() && resItemName.IsNotNullOrEmpty()) {
				var localizableImage = new LocalizableImage(Storage, resManagerName, resItemName);
				image.Value = localizableImage.Value;
			}
		}

		// Supplies built-in SVG defaults for four images. The other images get no default here.
		private void LoadDefaultUserTaskSvgImages() {
			LoadDefaultSvgImage(SmallSvgImage, "userTask_small.svg");
			LoadDefaultSvgImage(LargeSvgImage, "userTask_large.svg");
			LoadDefaultSvgImage(TitleSvgImage, "userTask_title.svg");
			LoadDefaultSvgImage(DcmSmallSvgImage, "dcm_userTask_small.svg");
		}

		// LoadLocalizableValues calls this before LoadDefaultUserTaskSvgImages. Resource values
		// therefore win, and the defaults only fill what resources left empty.
		private void LoadLocalizableStringSvgImages() {
			LoadLocalizableStringSvgImage(SmallSvgImage);
			LoadLocalizableStringSvgImage(LargeSvgImage);
			LoadLocalizableStringSvgImage(TitleSvgImage);
			LoadLocalizableStringSvgImage(DcmSmallSvgImage);
		}

		// Schemas loaded from metadata keep their own identity. Only a schema built in code gets
		// the fixed base UId and name.
		protected override void InitializeProperties() {
			if(IsDeserializedFromMetaData) {
				return;
			}
			UId = BaseSchemaUId;
			Name = "ProcessUserTask";
		}

		/// <exclude />
		/// <summary>
		/// Apply parameters from object.
		/// </summary>
		protected override void ApplyMetaDataValue(DataReader reader) {
			// The base handles its own keys first. Names matching none of these cases fall through
			// the switch unchanged.
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case ExecuteBodyPropertyName: {
						ExecuteBody = reader.GetStringValue();
						break;
					}
				case UsageTypePropertyName: {
						UsageType = reader.GetEnumValue<ProcessSchemaUsageType>();
						break;
					}
				case ParametersEditPageSchemaUIdPropertyName: {
						ParametersEditPageSchemaUId = reader.GetGuidValue();
						break;
					}
				case ParametersEditPageSchemaV2UIdPropertyName: {
						ParametersEditPageSchemaV2UId = reader.GetGuidValue();
						break;
					}
				case DcmParametersEditPageSchemaV2UIdPropertyName: {
						DcmParametersEditPageSchemaV2UId = reader.GetGuidValue();
						break;
					}
				case SerializeToDBPropertyName: {
						SerializeToDB = reader.GetBoolValue();
						break;
					}
				case IsUserTaskPropertyName: {
						IsUserTask = reader.GetBoolValue();
						break;
					}
				case EntitySchemaUIdPropertyName: {
						EntitySchemaUId = reader.GetGuidValue();
						break;
					}
				case EnableCustomEventHandlersPropertyName: {
						EnableCustomEventHandlers = reader.GetBoolValue();
						break;
					}
				case ColorPropertyName: {
						Color = reader.GetStringValue();
						break;
					}
				case IsPartialPropertyName: {
						IsPartial = reader.GetBoolValue();
						break;
					}
				case HasUserDefinedCodePropertyName: {
						HasUserDefinedCode = reader.GetBoolValue();
						break;
					}
				case IsInteractivePropertyName: {
						IsInteractive = reader.GetBoolValue();
						break;
					}
			}
		}

		// Runs after every value has been applied. Each parameter receives this schema's
		// DataValueTypeManager, then localizable values are set up before their culture values are
		// loaded.
		protected override void CompleteApplyingMetaDataValues() {
			base.CompleteApplyingMetaDataValues();
			foreach (ProcessSchemaParameter parameter in Parameters) {
				parameter.DataValueTypeManager = DataValueTypeManager;
			}
			InitializeLocalizableValues();
			LoadLocalizableValues();
		}

		protected void SetParametersDefInheritance() {
		}
		
		// Does nothing when HasUserDefinedCode is false. After the caller runs the save, the cache
		// is cleared, so the next read of UserDefinedCode loads the stored content again.
		internal void SaveUserDefinedCode(Action<Action<ISchemaContentSaver>> savingAction) {
			if (!HasUserDefinedCode) {
				return;
			}
			savingAction.Invoke(schemaContentSaver => {
				var contentDescriptor = CreateContentDescriptor();
				schemaContentSaver.SaveCs(contentDescriptor, StringUtilities.ToStream(UserDefinedCode, null));
			});
			_userDefinedCode = null;
		}

		// Always reads from storage and leaves the cache untouched, unlike the UserDefinedCode
		// getter.
		internal string ForceGetUserDefinedCode() {
			return ReadUserDefinedCode(false);
		}

		#endregion

		#region Methods: Public
		
		// Binds each localizable value to Storage and the given resource manager. Each item name
		// is built by StringUtilities.ConcatIfNotEmpty from resourceGroupName, the property's name
		// and a "." separator.
		public override void InitializeLocalizableValues(string resourceManagerName, string resourceGroupName = null) {
			base.InitializeLocalizableValues(resourceManagerName, resourceGroupName);
			Group.SetResourceInfo(Storage, resourceManagerName, StringUtilities.ConcatIfNotEmpty(resourceGroupName, "Group", "."), false);
			SmallSvgImage.SetResourceInfo(Storage, resourceManagerName, StringUtilities.ConcatIfNotEmpty(resourceGroupName, "SmallSvgImage", "."), false);
			LargeSvgImage.SetResourceInfo(Storage, resourceManagerName, StringUtilities.ConcatIfNotEmpty(resourceGroupName, "LargeSvgImage", "."), false);
			TitleSvgImage.SetResourceInfo(Storage, resourceManagerName, StringUtilities.ConcatIfNotEmpty(resourceGroupName, "TitleSvgImage", "."), false);
			SmallImage.SetResourceInfo(Storage, resourceManagerName, StringUtilities.ConcatIfNotEmpty(resourceGroupName, "SmallImage", "."), false);
			LargeImage.SetResourceInfo(Storage, resourceManagerName, StringUtilities.ConcatIfNotEmpty(resourceGroupName, "LargeImage", "."), false);
			MainLargeImage.SetResourceInfo(Storage, resourceManagerName, StringUtilities.ConcatIfNotEmpty(resourceGroupName, "MainLargeImage", "."), false);
			DcmSmallSvgImage.SetResourceInfo(Storage, resourceManagerName, StringUtilities.ConcatIfNotEmpty(resourceGroupName, "DcmSmallSvgImage", "."), false);
			NotificationImage.SetResourceInfo(Storage, resourceManagerName, StringUtilities.ConcatIfNotEmpty(resourceGroupName, "NotificationImage", "."), false);
			
		}

		// Reading each property here creates any missing value. All nine are added whatever
		// includeInherited is.
		public override void GetLocalizableValues(ICollection<LocalizableValue> values, bool includeInherited) {
			base.GetLocalizableValues(values, includeInherited);
			values.Add(Group);
			values.Add(SmallSvgImage);
			values.Add(LargeSvgImage);
			values.Add(TitleSvgImage);
			values.Add(DcmSmallSvgImage);
			values.Add(SmallImage);
			values.Add(LargeImage);
			values.Add(MainLargeImage);
			values.Add(NotificationImage);
		}

		// Culture values load first, then resource-based SVGs, then built-in SVG defaults. Each
		// later step only fills images that are still empty.
		public override void LoadLocalizableValues() {
			base.LoadLocalizableValues();
			Group.LoadCultureValues();
			SmallSvgImage.LoadCultureValues();
			LargeSvgImage.LoadCultureValues();
			TitleSvgImage.LoadCultureValues();
			DcmSmallSvgImage.LoadCultureValues();
			SmallImage.LoadCultureValues();
			LargeImage.LoadCultureValues();
			MainLargeImage.LoadCultureValues();
			NotificationImage.LoadCultureValues();
			LoadLocalizableStringSvgImages();
			LoadDefaultUserTaskSvgImages();
		}

		// Cloning goes through the copy constructor, so its rules about which values are copied
		// apply here too.
		public override object Clone() {
			return new ProcessUserTaskSchema(this);
		}

		public override void InitializeCreatedInSchemaUId() {
		}

		public override void InitializeModifiedInSchemaUId() {
		}

		// Each value is written under the same key that ApplyMetaDataValue reads, paired with a
		// default. ExecuteBody and UsageType use the protected default fields, so derived schemas
		// can change them.
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(ExecuteBodyPropertyName, ExecuteBody, _defaultExecuteBody);
			writer.WriteValue(UsageTypePropertyName, UsageType, _defaultUsageType);
			writer.WriteValue(ParametersEditPageSchemaUIdPropertyName, ParametersEditPageSchemaUId, Guid.Empty);
			writer.WriteValue(ParametersEditPageSchemaV2UIdPropertyName, ParametersEditPageSchemaV2UId, Guid.Empty);
			writer.WriteValue(DcmParametersEditPageSchemaV2UIdPropertyName, DcmParametersEditPageSchemaV2UId, Guid.Empty);
			writer.WriteValue(SerializeToDBPropertyName, SerializeToDB, false);
			writer.WriteValue(IsUserTaskPropertyName, IsUserTask, false);
			writer.WriteValue(EnableCustomEventHandlersPropertyName, EnableCustomEventHandlers, false);
			writer.WriteValue(EntitySchemaUIdPropertyName, EntitySchemaUId, Guid.Empty);
			writer.WriteValue(ColorPropertyName, Color, string.Empty);
			writer.WriteValue(IsPartialPropertyName, IsPartial, false);
			writer.WriteValue(HasUserDefinedCodePropertyName, HasUserDefinedCode, false);
			writer.WriteValue(IsInteractivePropertyName, IsInteractive, true);
		}

		// The fixed UId and name are assigned before the base runs, so it sees them. Localizable
		// values are set up last.
		public override void InitializePrimaryInfo() {
			InitializeProperties();
			base.InitializePrimaryInfo();
			InitializeLocalizableValues();
		}

		// Passes the UId lookups of parameters, methods, localizable strings and usings, in that
		// order, to Schema.FindItem.
		public MetaItem FindItemByUId(Guid uid) {
			return Schema.FindItem(uid,
				Parameters.FindByUId,
				Methods.FindByUId,
				LocalizableStrings.FindByUId,
				Usings.FindByUId);
		}

		// Same search order as FindItemByUId, but by name.
		public MetaItem FindItemByName(string name) {
			return Schema.FindItem(name,
				Parameters.FindByName,
				Methods.FindByName,
				LocalizableStrings.FindByName,
				Usings.FindByName);
		}

		// Returns the first method in Methods whose FindItemByUId locates the UId, or null when no
		// method does.
		public SchemaMethod FindMethodByArgumentUId(Guid uid) {
			foreach (SchemaMethod method in Methods) {
				if (method.FindItemByUId(uid) != null) {
					return method;
				}
			}
			return null;
		}

		public bool AssignParentSchema(ProcessUserTaskSchema parentSchema) {
			return false;
		}
		#endregion

		#region Methods: Public | InstanceFactory

		// Needs InstanceFactory to be set. The user task is created by the factory, not by this
		// schema.
		public virtual ProcessUserTask CreateProcessUserTask(UserConnection userConnection) {
			return InstanceFactory.CreateUserTask(userConnection);
		}

		// Delegates to the schema extension supplied by InstanceFactory.
		public virtual Dictionary<Guid, string> GetResultParameterAllValues(UserConnection userConnection,
			ProcessSchemaUserTask userTask) {
			return InstanceFactory.GetSchemaExtension().GetResultParameterAllValues(userConnection, userTask);
		}
		
		// Delegates to the schema extension supplied by InstanceFactory, passing the target schema
		// through.
		public virtual void SynchronizeDynamicParameters(UserConnection userConnection, ProcessUserTaskSchema target) {
			InstanceFactory.GetSchemaExtension().SynchronizeDynamicParameters(userConnection, target);
		}
		
		// Delegates to the schema extension supplied by InstanceFactory.
		public virtual void SynchronizeParameters(ProcessSchemaUserTask schemaElement) {
			InstanceFactory.GetSchemaExtension().SynchronizeParameters(schemaElement);
		}

		#endregion

		// Names of the three extension-backed methods above. nameof keeps the list correct if a
		// method is renamed.
		internal static readonly List<string> DesignSchemaMethods = new List<string> {
			nameof(GetResultParameterAllValues),
			nameof(SynchronizeDynamicParameters),
			nameof(SynchronizeParameters)
		};
	}

}
