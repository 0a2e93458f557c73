/*
 * Defines the descriptors for a set of data value types. Each descriptor is built around a
 * DataValueTypeManager that is passed to its base, then sets its identity (UId and Name) and a
 * caption resource key, and some also set Size or ValueType. Many override ClientDataValueType to
 * map the type to the string name the client side uses. VirtualDataValueType is the abstract base
 * for the non-storage types and gives them an empty DataValueTypeEditor unless a subclass
 * overrides it. DataValueTypeEditor holds an editor control's type name, xtype and optional
 * default configuration. DataValueTypeGroupCollection finds groups by exact, case-sensitive name.
 */
namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Drawing;
	using DorraVex.Common;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Entities.Events;
	using DorraVex.Core.Factories;
	using DorraVex.Core.Packages;
	using DorraVex.Core.Process;
	using DorraVex.File.Abstractions;
	using Compilation;

	#region Class: MediumTextDataValueType

	/// <summary>
	/// Represents medium text data type.
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.General)]
	public class MediumTextDataValueType : TextDataValueType
	{
		/// <summary>
		/// Declared with new, so this hides the inherited TextSize inside this class; the
		/// constructor copies it into Size, making 250 the size this instance reports.
		/// </summary>
		public new const int TextSize = 250;

		#region Constructors: Public

		/// <exception cref="System.ArgumentNullException">System.ArgumentNullException.</exception>
		public MediumTextDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager)  {
			// The identifier comes from a shared constant on DataValueType, so other code can
			// match this type by UId without creating an instance.
			UId = DataValueType.MediumTextDataValueTypeUId;
			Name = "MediumText";
			// Inside this class the unqualified TextSize resolves to the hiding constant above, so
			// Size becomes 250 rather than the base value.
			Size = TextSize;
			Caption.SetResourceInfo("DorraVex.Core", "MediumTextDataValueType.Caption");
		}

		#endregion

		/// <summary>
		/// Medium and long text both map to the same client TEXT type, so the client sees no length
		/// difference between them; only Size differs.
		/// </summary>
		public override string ClientDataValueType {
			// DorraVex.DataValueType.TEXT
			get {
				return "DorraVex.DataValueType.TEXT";
			}
		}

	}

	#endregion

	#region Class: LongTextDataValueType

	/// <summary>
	/// Represents long text data type.
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.General)]
	public class LongTextDataValueType : TextDataValueType
	{
		/// <summary>
		/// Hides the inherited TextSize in the same way as MediumTextDataValueType, but with 500.
		/// </summary>
		public new const int TextSize = 500;

		#region Constructors: Public

		/// <exception cref="System.ArgumentNullException">System.ArgumentNullException.</exception>
		public LongTextDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager)  {
			// A literal GUID is this type's identity; unlike MediumText, it is not taken from a
			// DataValueType constant.
			UId = new Guid("{5CA35F10-A101-4C67-A96A-383DA6AFACFC}");
			Name = "LongText";
			Size = TextSize;
			Caption.SetResourceInfo("DorraVex.Core", "LongTextDataValueType.Caption");
		}

		#endregion

		public override string ClientDataValueType {
			// DorraVex.DataValueType.TEXT
			get {
				return "DorraVex.DataValueType.TEXT";
			}
		}

	}

	#endregion

	#region Class: MoneyDataValueType

	/// <summary>
	/// Represents money data type.
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.General)]
	public class MoneyDataValueType : Float2DataValueType
	{
		#region Constructors: Public

		/// <exception cref="System.ArgumentNullException">System.ArgumentNullException.</exception>
		public MoneyDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager)  {
			// Money derives from Float2DataValueType but replaces its UId and Name, so it is a
			// separate type that reuses the Float2 behaviour it does not override.
			UId = new Guid("{969093E2-2B4E-463B-883A-3D3B8C61F0CD}");
			Name = "Money";
			Caption.SetResourceInfo("DorraVex.Core", "MoneyDataValueType.Caption");
			// The base constructor runs before this body, so this assignment replaces any Size the
			// Float2 base set.
			Size = 20;
		}

		#endregion

		/// <summary>
		/// Overrides the client mapping so money values reach the client as MONEY rather than as
		/// whatever the Float2 base reports.
		/// </summary>
		public override string ClientDataValueType {
			// DorraVex.DataValueType.MONEY
			get {
				return "DorraVex.DataValueType.MONEY";
			}
		}

	}

	#endregion

	#region Class: VirtualDataValueType

	/// <summary>
	/// UsageType None marks the abstract base itself as not offered in design mode; each subclass
	/// sets its own usage type on its own attribute.
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.None)]
	public abstract class VirtualDataValueType : DataValueType
	{
		protected VirtualDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
		}

		/// <summary>
		/// Both names are empty and no default configuration is passed, so IsEmpty is true for this
		/// editor; subclasses that need a real editor override this.
		/// </summary>
		protected override DataValueTypeEditor CreateDataValueTypeEditor() {
			return new DataValueTypeEditor(string.Empty, string.Empty);
		}
	}

	#endregion

	#region Class: ObjectDataValueType

	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.None)]
	public class ObjectDataValueType : VirtualDataValueType
	{
		#region Constructors: Public

		/// <exception cref="System.ArgumentNullException">System.ArgumentNullException.</exception>
		public ObjectDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			// ValueType is not assigned in this constructor, so AssemblyName and AssemblyLocation
			// read whatever ValueType the base provides.
			UId = new Guid("{84ED6865-9692-4c98-AAED-4D15B96A95C2}");
			Name = "Object";
			Caption.SetResourceInfo("DorraVex.Core", "ObjectDataValueType.Caption");
		}

		#endregion

		public override string ClientDataValueType {
			// DorraVex.DataValueType.CUSTOM_OBJECT
			get {
				return "DorraVex.DataValueType.CUSTOM_OBJECT";
			}
		}

		#region Properties: Public

		/// <summary>
		/// Simple name of the assembly that defines ValueType, read through Assembly.GetName().
		/// </summary>
		public string AssemblyName {
			get {
				return ValueType.Assembly.GetName().Name;
			}
		}

		/// <summary>
		/// File path of the assembly that defines ValueType, as reported by Assembly.Location.
		/// </summary>
		public string AssemblyLocation {
			get {
				return ValueType.Assembly.Location;
			}
		}

		#endregion

		/// <summary>
		/// Returns the same empty editor the VirtualDataValueType base already returns.
		/// </summary>
		protected override DataValueTypeEditor CreateDataValueTypeEditor() {
			return new DataValueTypeEditor(string.Empty, string.Empty);
		}
	}

	#endregion

	#region Class: LocalizableStringDataValueType

	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.Advanced)]
	public class LocalizableStringDataValueType : VirtualDataValueType
	{

		#region Constructors: Public

		/// <exception cref="System.ArgumentNullException">System.ArgumentNullException.</exception>
		public LocalizableStringDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			UId = DataValueType.LocalizableStringDataValueTypeUId;
			Name = "LocalizableStringDataValueType";
			Caption.SetResourceInfo("DorraVex.Core", "LocalizableStringDataValueType.Caption");
			// With ValueType set to LocalizableString, AssemblyName and AssemblyLocation below
			// describe the assembly that defines LocalizableString.
			ValueType = typeof(LocalizableString);
		}

		#endregion

		/// <summary>
		/// Localizable strings are sent to the client as plain TEXT.
		/// </summary>
		public override string ClientDataValueType {
			// DorraVex.DataValueType.TEXT
			get {
				return "DorraVex.DataValueType.TEXT";
			}
		}

		/// <summary>
		/// Of the classes here, only this one overrides UseClientEncoding, and it returns true.
		/// </summary>
		public override bool UseClientEncoding {
            get { return true; }
        }

		#region Properties: Public

		public string AssemblyName {
			get {
				return ValueType.Assembly.GetName().Name;
			}
		}

		public string AssemblyLocation {
			get {
				return ValueType.Assembly.Location;
			}
		}

		#endregion

		protected override DataValueTypeEditor CreateDataValueTypeEditor() {
			return new DataValueTypeEditor(string.Empty, string.Empty);
		}
	}

	#endregion

	#region Class: LocalizableImageDataValueType

    [DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.None)]
	public class LocalizableImageDataValueType : VirtualDataValueType
	{
		#region Constructors: Public

		/// <exception cref="System.ArgumentNullException">System.ArgumentNullException.</exception>
		public LocalizableImageDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			UId = new Guid("{C53357F7-6BC7-49E9-BEB0-98C13D055095}");
			Name = "LocalizableImageDataValueType";
			Caption.SetResourceInfo("DorraVex.Core", "LocalizableImageDataValueType.Caption");
			// ValueType is LocalizableImage, which the assembly properties below read.
			ValueType = typeof(LocalizableImage);
		}

		#endregion

		#region Properties: Public

		public string AssemblyName {
			get {
				return ValueType.Assembly.GetName().Name;
			}
		}

		public string AssemblyLocation {
			get {
				return ValueType.Assembly.Location;
			}
		}

		#endregion

		protected override DataValueTypeEditor CreateDataValueTypeEditor() {
			// Of the virtual types here, only this one supplies a non-empty editor, a file upload
			// control, so IsEmpty is false for it.
			return new DataValueTypeEditor("FileUploadEdit", "fileuploadedit");
		}
	}

	#endregion

	#region Class: UnitDataValueType

	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.None)]
	public class UnitDataValueType : VirtualDataValueType
	{
		#region Constructors: Public

		/// <exception cref="System.ArgumentNullException">System.ArgumentNullException.</exception>
		public UnitDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			// No ValueType is set here, so the assembly properties depend on the value the base
			// holds.
			UId = new Guid("{E252D04B-D975-4fd2-B897-DCECE3BEA433}");
			Name = "UnitDataValueType";
			Caption.SetResourceInfo("DorraVex.Core", "UnitDataValueType.Caption");
		}

		#endregion

		#region Properties: Public

		public string AssemblyName {
			get {
				return ValueType.Assembly.GetName().Name;
			}
		}

		public string AssemblyLocation {
			get {
				return ValueType.Assembly.Location;
			}
		}

		#endregion

		protected override DataValueTypeEditor CreateDataValueTypeEditor() {
			return new DataValueTypeEditor(string.Empty, string.Empty);
		}
	}

	#endregion

	#region Class: EntityDataValueType

	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.Advanced)]
	public class EntityDataValueType : VirtualDataValueType
	{
		#region Constructors: Public

		/// <exception cref="System.ArgumentNullException">System.ArgumentNullException.</exception>
		public EntityDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			UId = new Guid("{EBD85D37-0ABF-4BBF-BB32-97DC3DFFCC8C}");
			Name = "EntityDataValueType";
			Caption.SetResourceInfo("DorraVex.Core", "EntityDataValueType.Caption");
			// Entity has no editor override, so it keeps the empty editor from
			// VirtualDataValueType.
			ValueType = typeof(Entity);
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Marks entity values as lookups; EntityCollectionDataValueType reports the same.
		/// </summary>
		public override bool IsLookup {
			get { return true; }
		}

		public string AssemblyName {
			get {
				return ValueType.Assembly.GetName().Name;
			}
		}

		public string AssemblyLocation {
			get {
				return ValueType.Assembly.Location;
			}
		}

		#endregion

	}

	#endregion

	#region Class: EntityColumnMappingCollectionDataValueType

	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.None)]
	public class EntityColumnMappingCollectionDataValueType : VirtualDataValueType
	{
		#region Constructors: Public

		/// <exception cref="System.ArgumentNullException">System.ArgumentNullException.</exception>
		public EntityColumnMappingCollectionDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			UId = DataValueType.EntityColumnMappingCollectionDataValueTypeUId;
			Name = "EntityColumnMappingCollectionDataValueType";
			Caption.SetResourceInfo("DorraVex.Core", "EntityColumnMappingCollectionDataValueType.Caption");
			// ValueType is EntityColumnMappingCollection; no ClientDataValueType override is
			// declared in this class.
			ValueType = typeof(EntityColumnMappingCollection);
		}

		#endregion

		#region Properties: Public

		public string AssemblyName {
			get {
				return ValueType.Assembly.GetName().Name;
			}
		}

		public string AssemblyLocation {
			get {
				return ValueType.Assembly.Location;
			}
		}

		#endregion
	}

	#endregion

	#region Class: EntityCollectionDataValueType

	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.Advanced)]
	public class EntityCollectionDataValueType : VirtualDataValueType
	{
		#region Constructors: Public

		/// <exception cref="System.ArgumentNullException">System.ArgumentNullException.</exception>
		public EntityCollectionDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			UId = DataValueType.EntityCollectionDataValueTypeUId;
			Name = "EntityCollectionDataValueType";
			Caption.SetResourceInfo("DorraVex.Core", "EntityCollectionDataValueType.Caption");
			// Same pattern as EntityDataValueType, but for a collection of entities; IsLookup
			// below is also true.
			ValueType = typeof(EntityCollection);
		}

		#endregion

		#region Properties: Public

		public override bool IsLookup {
			get { return true; }
		}

		public string AssemblyName {
			get {
				return ValueType.Assembly.GetName().Name;
			}
		}

		public string AssemblyLocation {
			get {
				return ValueType.Assembly.Location;
			}
		}

		#endregion
	}

	#endregion

	#region Class: LocalizableParameterValuesListDataValueType

	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.None)]
	public class LocalizableParameterValuesListDataValueType : VirtualDataValueType
	{
		#region Constructors: Public

		/// <exception cref="System.ArgumentNullException">System.ArgumentNullException.</exception>
		public LocalizableParameterValuesListDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			UId = DataValueType.LocalizableParameterValuesListDataValueTypeUId;
			Name = "LocalizableParameterValuesListDataValueType";
			Caption.SetResourceInfo("DorraVex.Core", "LocalizableParameterValuesListDataValueType.Caption");
			// Shares LocalizableString as its ValueType with LocalizableStringDataValueType, but
			// has its own UId and Name, so the two stay distinct by identity.
			ValueType = typeof(LocalizableString);
		}

		#endregion

		#region Properties: Public

		public string AssemblyName {
			get {
				return ValueType.Assembly.GetName().Name;
			}
		}

		public string AssemblyLocation {
			get {
				return ValueType.Assembly.Location;
			}
		}

		#endregion
	}

	#endregion

	#region Class: MetaDataTextDataValueType

	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.None)]
	public class MetaDataTextDataValueType : VirtualDataValueType
	{
		#region Constructors: Public

		/// <exception cref="System.ArgumentNullException">System.ArgumentNullException.</exception>
		public MetaDataTextDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			UId = DataValueType.MetaDataTextDataValueTypeUId;
			Name = "MetaDataTextDataValueType";
			Caption.SetResourceInfo("DorraVex.Core", "MetaDataTextDataValueType.Caption");
			// A virtual type whose values are plain strings; it keeps the base's empty editor.
			ValueType = typeof(string);
		}

		#endregion

	}

	#endregion

	#region Class: ObjectListDataValueType

	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.Advanced)]
	public class ObjectListDataValueType : VirtualDataValueType
	{

		#region Constructors: Public

		/// <exception cref="System.ArgumentNullException">System.ArgumentNullException.</exception>
		public ObjectListDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			UId = DataValueType.ObjectListDataValueTypeUId;
			// Name comes from the static property below, so code can compare against "ObjectList"
			// without an instance.
			Name = ObjectListDataValueTypeName;
			Caption.SetResourceInfo("DorraVex.Core", "ObjectListDataValueType.Caption");
			ValueType = typeof(IObjectList);
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Static, so callers can read the name without an instance; the constructor assigns the
		/// same value to Name.
		/// </summary>
		public static string ObjectListDataValueTypeName {
			get { return "ObjectList"; }
		}

		#endregion

		#region Properties: Public

		public override string ClientDataValueType {
			// DorraVex.DataValueType.OBJECT_LIST
			get {
				return "DorraVex.DataValueType.OBJECT_LIST";
			}
		}

		#endregion

	}

	#endregion

	#region Class: CompositeObjectListDataValueType

	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.Advanced)]
	public class CompositeObjectListDataValueType : VirtualDataValueType
	{

		#region Constructors: Public

		/// <exception cref="System.ArgumentNullException">System.ArgumentNullException.</exception>
		public CompositeObjectListDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			UId = DataValueType.CompositeObjectListDataValueTypeUId;
			Name = CompositeObjectListDataValueTypeName;
			Caption.SetResourceInfo("DorraVex.Core", "CompositeObjectListDataValueType.Caption");
			// ValueType is the closed generic ICompositeObjectList<ICompositeObject>, not the open
			// generic definition.
			ValueType = typeof(ICompositeObjectList<ICompositeObject>);
		}

		#endregion

		#region Properties: Public

		public static string CompositeObjectListDataValueTypeName {
			get { return "CompositeObjectList"; }
		}

		#endregion

		#region Properties: Public

		public override string ClientDataValueType {
			// DorraVex.DataValueType.COMPOSITE_OBJECT_LIST
			get {
				return "DorraVex.DataValueType.COMPOSITE_OBJECT_LIST";
			}
		}

		#endregion

	}

	#endregion

	#region Class: FileLocatorDataValueType

	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.Advanced)]
	public class FileLocatorDataValueType : VirtualDataValueType
	{

		#region Constructors: Public

		/// <exception cref="System.ArgumentNullException">System.ArgumentNullException.</exception>
		public FileLocatorDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			UId = DataValueType.FileLocatorDataValueTypeUId;
			// As with ObjectList, the Name is shared through a static property so callers can
			// match it without an instance.
			Name = FileLocatorDataValueTypeName;
			Caption.SetResourceInfo("DorraVex.Core", "FileLocatorDataValueType.Caption");
			// Values are IFileLocator instances, sent to the client as FILE_LOCATOR.
			ValueType = typeof(IFileLocator);
		}

		#endregion

		#region Properties: Public

		public static string FileLocatorDataValueTypeName {
			get { return "FileLocator"; }
		}

		#endregion

		#region Properties: Public

		public override string ClientDataValueType {
			// DorraVex.DataValueType.FILE_LOCATOR
			get {
				return "DorraVex.DataValueType.FILE_LOCATOR";
			}
		}

		#endregion

	}

	#endregion

	#region Class: DataValueTypeEditor

	/// <summary>
	/// An editor description whose values are fixed at construction and exposed only through
	/// getters.
	/// </summary>
	public class DataValueTypeEditor
	{
		private readonly string _controlTypeName;

		private readonly string _controlXType;
		
		/// <summary>
		/// Stays null when the two-argument constructor is used; IsEmpty and Equals both check for
		/// that null.
		/// </summary>
		private readonly Dictionary<string, object> _defConfiguration;
		
		public DataValueTypeEditor(string controlTypeName, string controlXType) {
			_controlTypeName = controlTypeName;
			_controlXType = controlXType;
		}

		public DataValueTypeEditor(string controlTypeName, string controlXType, Dictionary<string, object> defConfiguration) {
			_controlTypeName = controlTypeName;
			_controlXType = controlXType;
			_defConfiguration = defConfiguration;
		}
		
		#region Properties: Public

		public string ControlTypeName {
			get { return _controlTypeName; }
		}

		public string ControlXType
		{
			get
			{
				return _controlXType;
			}
		}

		public Dictionary<string, object> DefConfiguration {
			get { return _defConfiguration; }
		}

		/// <summary>
		/// True only when both names are null or empty and no configuration was given. For example,
		/// ("", "") gives true, but ("", "", new Dictionary&lt;string, object&gt;()) gives false,
		/// because an empty dictionary still counts as present.
		/// </summary>
		public bool IsEmpty {
			get {
				if (!string.IsNullOrEmpty(ControlTypeName)) {
					return false;
				}
				if (!string.IsNullOrEmpty(ControlXType)) {
					return false;
				}
				if (DefConfiguration != null) {
					return false;
				}
				return true;
			}
		}

		#endregion

		/// <summary>
		/// Two editors count as equal when their control type names match, or when the other
		/// editor's configuration equals this one's. ControlXType is never compared, so ("A", "x")
		/// and ("A", "y") are equal.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj == null) {
				return false;
			}
			var editor = obj as DataValueTypeEditor;
			if (editor == null) {
				return false;
			}

			// string.Equals is ordinal and case-sensitive, so "Edit" and "edit" do not match here.
			if (editor.ControlTypeName.Equals(ControlTypeName)) {
				return true;
			}

			// Dictionary does not override Equals, so this passes only when both editors hold the
			// same dictionary instance.
			if (editor.DefConfiguration != null && editor.DefConfiguration.Equals(DefConfiguration)) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the hash from object identity, not from the fields Equals compares.
		/// </summary>
		public override int GetHashCode() {
			return base.GetHashCode();
		}
	}

	#endregion

	#region Class: DataValueTypeGroupCollection

	public class DataValueTypeGroupCollection : Collection<DataValueTypeGroup>
	{

		#region Methods: Public

		/// <summary>
		/// Linear scan that returns the first group whose Name matches exactly and
		/// case-sensitively, or null when none matches; it does no argument check.
		/// </summary>
		public DataValueTypeGroup FindByName(string name) {
			foreach (DataValueTypeGroup group in this) {
				if (string.Equals(group.Name, name, StringComparison.Ordinal)) {
					return group;
				}
			}
			return null;
		}

		/// <exception cref="DorraVex.Common.ArgumentNullOrEmptyException">DorraVex.Common.ArgumentNullOrEmptyException.</exception>
		/// <exception cref="DorraVex.Common.ItemNotFoundException">DorraVex.Common.ItemNotFoundException.</exception>
		public DataValueTypeGroup GetByName(string name) {
			// Unlike FindByName, a null or empty name is rejected before the search.
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullOrEmptyException("name");
			}

			foreach (DataValueTypeGroup group in this) {
				if (string.Equals(group.Name, name, StringComparison.Ordinal)) {
					return group;
				}
			}
			// A miss is reported with an exception carrying a localizable message and the name
			// that was searched for, not with a null result.
			throw new ItemNotFoundException(
				new LocalizableString("DorraVex.Core", "DataValueTypeGroupCollection.Exception.DataValueTypeGroupNotFoundBy.Name"), name);
		}

		#endregion
	}

	#endregion
}
