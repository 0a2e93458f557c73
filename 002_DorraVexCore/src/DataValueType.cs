/*
 * Root of the value type hierarchy. Each subclass sets its UId, Name, caption and CLR ValueType in
 * its constructor, and the base supplies defaults such as DefValue and the Is* flags for
 * subclasses to override. Values pass through GetValueForSave on the way to the database and
 * GetValueForLoad on the way back, and both fall back on DefValue for missing values. Editor and
 * UsageType are computed once per instance and cached. Equality depends only on the runtime class,
 * and the static UIds give each built-in type a fixed identifier.
 */
using System;
using System.Diagnostics;
using DorraVex.Common;
using DorraVex.Core.Entities;

namespace DorraVex.Core
{
	[DebuggerDisplay("Name = {Name}")]
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.None)]
	public abstract class DataValueType : IManagerItemInstance {
		#region Constants : Internal
		
		/// <summary>
		/// Names that subclasses assign to Name, for example Float1TypeName in Float1DataValueType.
		/// </summary>
		internal const string GuidTypeName = "Guid";
		internal const string IntegerTypeName = "Integer";
		internal const string DateTimeTypeName = "DateTime";
		internal const string BinaryTypeName = "Binary";
		internal const string BooleanTypeName = "Boolean";
		internal const string MaxSizeTextTypeName = "MaxSizeText";
		internal const string TextTypeName = "Text";
		internal const string LookupTypeName = "Lookup";

		internal const string Float1TypeName = "Float1";
		#endregion

		#region Fields : Private

		private string _name;
		private LocalizableString _caption;
		private LocalizableString _description;
		/// <summary>
		/// These flags guard the cached UsageType and Editor. Once a flag is set, the cached value
		/// is returned without being computed again, even when the created editor is null.
		/// </summary>
		private bool _isUsageTypeInitialized;
		private DesignModeUsageType _usageType;
		private bool _isEditorInitialized;
		private DataValueTypeEditor _editor;

		#endregion

		#region Constructors : Protected

		/// <summary>
		/// Caption and Description are set through their merging setters, so subclasses can call
		/// SetResourceInfo on them right after this constructor. ValueType stays object until a
		/// subclass narrows it.
		/// </summary>
		protected DataValueType(DataValueTypeManager dataValueTypeManager) {
			DataValueTypeManager = dataValueTypeManager;
			Caption = new LocalizableString();
			Description = new LocalizableString();
			ValueType = typeof(object);
		}

		#endregion

		#region IManagerItemInstance

		public IManagerItem ManagerItem {
			get;
			set;
		}

		#endregion

		#region IManagerItem

		public IManager Manager => ManagerItem.Manager;

		#endregion

		#region Properties : Public

		public DataValueTypeManager DataValueTypeManager {
			get;
		}

		public Guid UId {
			get;
			set;
		}

		public string Name {
			get	{
				return _name;
			}
			set	{
				// Only a valid identifier or an empty string is stored. Anything else throws
				// ArgumentException and keeps the previous name.
				if (value.IsValidIdentifierOrEmpty()) {
					_name = value;
				} else {
					throw new ArgumentException(string.Format(new LocalizableString("DorraVex.Core",
						"DataValueType.Exception.TypeNameIsNotValidIdentifier"), value));
				}
			}
		}

		public LocalizableString Caption {
			get {
				return _caption;
			}
			// The stored value is the result of LocalizableString.Merge over the current and the
			// assigned value, not the assigned value itself.
			set {
				_caption = LocalizableString.Merge(_caption, value);
			}
		}

		public LocalizableString Description {
			get {
				return _description;
			}
			set {
				_description = LocalizableString.Merge(_description, value);
			}
		}

		public Type ValueType {
			get;
			set;
		}

		/// <summary>
		/// Null in the base, so GetValueForSave passes null on to the converter unless a subclass
		/// supplies a default such as 0, decimal zero or an empty string.
		/// </summary>
		public virtual object DefValue => null;

		public virtual bool IsLookup => false;

		public virtual bool IsDateTime => false;

		public virtual bool IsMultiLookup => false;

		public virtual bool IsBinary => false;

		public virtual bool UseClientEncoding => false;

		public virtual bool UseConvertForXml => false;

		public virtual bool IsNumeric => false;

		public virtual bool IsSecure => false;

		public virtual bool IsLocalizableText => false;

		public DesignModeUsageType UsageType {
			get {
				if (_isUsageTypeInitialized) {
					return _usageType;
				}
				// Reads the attribute from the exact runtime class only, so every concrete
				// subclass needs its own DesignModeClass attribute. Without one the cast yields
				// null and reading UsageType throws NullReferenceException.
				var attribute = (DesignModeClassAttribute)Attribute.GetCustomAttribute(GetType(), typeof(DesignModeClassAttribute), false);
				_usageType = attribute.UsageType;
				_isUsageTypeInitialized = true;
				return _usageType;
			}
		}

		public DataValueTypeEditor Editor {
			get {
				if (_isEditorInitialized) {
					return _editor;
				}
				// Built by the subclass's CreateDataValueTypeEditor on first access only.
				_editor = CreateDataValueTypeEditor();
				_isEditorInitialized = true;
				return _editor;
			}
		}

		public virtual string ClientDataValueType => "DorraVex.DataValueType.UNKNOWN";
		
		/// <summary>
		/// True only for the localizable parameter values list UId and the entity column mapping
		/// collection UId.
		/// </summary>
		internal static bool GetIsComplexLocalizableValueType(Guid dataValueTypeUId) {
			return (dataValueTypeUId == LocalizableParameterValuesListDataValueTypeUId)
				|| (dataValueTypeUId == EntityColumnMappingCollectionDataValueTypeUId);
		}

		#endregion

		#region Method : Public

		public static Guid BooleanDataValueTypeUId { get; } = new Guid("{90B65BF8-0FFC-4141-8779-2420877AF907}");

		public static Guid ShortTextDataValueTypeUId { get; } = new Guid("{325A73B8-0F47-44A0-8412-7606F78003AC}");

		public static Guid MediumTextDataValueTypeUId { get; } = new Guid("{DDB3A1EE-07E8-4D62-B7A9-D0E618B00FBD}");

		public static Guid LongTextDataValueTypeUId { get; } = new Guid("{5CA35F10-A101-4C67-A96A-383DA6AFACFC}");

		public static Guid MaxSizeTextDataValueTypeUId { get; } = new Guid("{C0F04627-4620-4bc0-84E5-9419DC8516B1}");

		public static Guid TextDataValueTypeUId { get; } = new Guid("{8B3F29BB-EA14-4ce5-A5C5-293A929B6BA2}");

		public static Guid SecureTextDataValueTypeUId { get; } = new Guid("{3509B9DD-2C90-4540-B82E-8F6AE85D8248}");

		public static Guid HashTextDataValueTypeUId { get; } = new Guid("{ECBCCE18-2A17-4ead-829A-9D02FA9578A4}");

		public static Guid DbObjectNameDataValueTypeUId { get; } = new Guid("{0EAAA70F-2A5A-444e-BDF1-98B37895C820}");

		public static Guid LocalizableStringDataValueTypeUId { get; } = new Guid("{95C6E6C4-2CC8-46BE-A1CB-96F942655F86}");

		public static Guid IntegerDataValueTypeUId { get; } = new Guid("{6B6B74E2-820D-490E-A017-2B73D4CCF2B0}");

		public static Guid FloatDataValueTypeUId { get; } = new Guid("{57EE4C31-5EC4-45FA-B95D-3A2868AA89A8}");

		public static Guid Float1DataValueTypeUId { get; } = new Guid("{07BA84CE-0BF7-44B4-9F2C-7B15032EB98C}");

		public static Guid Float2DataValueTypeUId { get; } = new Guid("{5CC8060D-6D10-4773-89FC-8C12D6F659A6}");

		public static Guid Float3DataValueTypeUId { get; } = new Guid("{3F62414E-6C25-4182-BCEF-A73C9E396F31}");

		public static Guid Float4DataValueTypeUId { get; } = new Guid("{FF22E049-4D16-46EE-A529-92D8808932DC}");

		public static Guid Float8DataValueTypeUId { get; } = new Guid("{A4AAF398-3531-4A0D-9D75-A587F5B5B59E}");

		public static Guid MoneyDataValueTypeUId { get; } = new Guid("{969093E2-2B4E-463B-883A-3D3B8C61F0CD}");

		public static Guid LookupDataValueTypeUId { get; } = new Guid("{B295071F-7EA9-4e62-8D1A-919BF3732FF2}");

		public static Guid GuidDataValueTypeUId { get; } = new Guid("{23018567-A13C-4320-8687-FD6F9E3699BD}");

		public static Guid DateTimeDataValueTypeUId { get; } = new Guid("{D21E9EF4-C064-4012-B286-FA1A8171DA44}");

		public static Guid DateDataValueTypeUId { get; } = new Guid("{603D4960-A1A2-45e9-B232-206A54421B01}");

		public static Guid BinaryDataValueTypeUId { get; } = new Guid("{B7342B7A-5DDE-40de-AA7C-24D2A57B3202}");

		public static Guid TimeDataValueTypeUId { get; } = new Guid("{04CC757B-8F06-482c-8A1A-0C0E171D2410}");

		public static Guid EntityCollectionDataValueTypeUId { get; } = new Guid("{51FB23BA-3EB2-11E2-B7D5-B0C76188709B}");

		public static Guid EntityColumnMappingCollectionDataValueTypeUId { get; } = new Guid("{B53EAA2A-4BB7-4A6B-9F4F-58CCAB293E31}");

		public static Guid LocalizableParameterValuesListDataValueTypeUId { get; } = new Guid("{CFFC4762-C5C7-44BC-8CC6-CB55ABA6E06B}");

		public static Guid MetaDataTextDataValueTypeUId { get; } = new Guid("{394E160F-C8E0-46FA-9C0D-75D97E9E9169}");

		/// <summary>
		/// Defines object list data value type system value UId.
		/// </summary>
		public static Guid ObjectListDataValueTypeUId { get; } = new Guid("4B51A8B5-1EE9-4437-9D58-F35E083CBCDF");

		/// <summary>
		/// Defines composite object list data value type system value UId.
		/// </summary>
		public static Guid CompositeObjectListDataValueTypeUId { get; } = new Guid("651EC16F-D140-46DB-B9E2-825C985A8AC2");

		/// <summary>
		/// Defines file locator data value type system value UId.
		/// </summary>
		public static Guid FileLocatorDataValueTypeUId { get; } = new Guid("A33C9252-D401-453E-949D-169157067ED9");

		/// <summary>
		/// Two instances are equal whenever they share a runtime class, whatever their UId or Name.
		/// GetHashCode uses the same class, so equal instances hash alike.
		/// </summary>
		public override bool Equals(object obj) {
			return (obj != null) && (obj.GetType() == GetType());
		}

		public override int GetHashCode() {
			return GetType().GetHashCode();
		}

		/// <summary>
		/// The base accepts every value. Numeric subclasses check bounds and add messages to
		/// validationMessages.
		/// </summary>
		public virtual bool Validate(EntityColumnValue columnValue, EntityValidationMessageCollection validationMessages) {
			return true;
		}

		#endregion

		#region Methods : Protected

		protected abstract DataValueTypeEditor CreateDataValueTypeEditor();

		#endregion

		#region Methods : ValueConverting

		public virtual object GetValueForSave(UserConnection userConnection, object value) {
			// Example: for TextDataValueType, whose DefValue is an empty string, a null value is
			// saved as "". In the base, DefValue is null, so null reaches the converter.
			if (value == null) {
				// Default value for current data type
				value = DefValue;
			}
			return userConnection.DBTypeConverter.ValueToDBValue(value);
		}

		public virtual object GetValueForLoad(UserConnection userConnection, object value)
		{
			// DBNull becomes null and any other value passes through unchanged. Several subclasses
			// return DefValue here instead of null.
			return System.DBNull.Value.Equals(value) ? null : value;
		}

		public virtual object GetDisplayValueForLoad(UserConnection userConnection, object value) {
			// Unless overridden, a display load gives the same result as an ordinary load.
			return GetValueForLoad(userConnection, value);
		}

		public virtual string GetColumnDisplayValue(EntitySchemaColumn column, object value) {
			return value.ValueAsType<string>();
		}

		public virtual string GetDisplayValue(object value) {
			// A null value throws NullReferenceException here, since ToString is called on it
			// directly.
			return value.ToString();
		}

		#endregion

	}
}
