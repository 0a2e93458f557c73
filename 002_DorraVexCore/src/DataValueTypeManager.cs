/*
 * Registers the built-in data value types as manager items and creates DataValueType objects from
 * them on demand. InitializeAllItemCollection fills the item list, and each item carries a UId, a
 * lookup Name, a class name and a group name. The Initialize*Instance overrides turn an item's
 * class name into an object by reflection, pass the manager to its constructor and link the object
 * back to the item. Public lookups then search the items by name, by DataValueType class, by
 * wrapped CLR type or by group, and create missing instances as they go. Groups is a separate,
 * lazily built list whose names must match the items' GroupName strings.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using DorraVex.Common;
using DorraVex.Core.Entities;
using DorraVex.Core.Factories;
using DorraVex.Core.Process;
using DorraVex.File.Abstractions;

namespace DorraVex.Core
{
	#region Class: DataValueTypeManager

	/// <summary>
	/// Hold and operate of DataValueType collection. Factory class for <see cref="DataValueType" /> instances.
	/// </summary>
	public class DataValueTypeManager : Manager<DataValueTypeManagerItem, DataValueType>
	{

		#region Constants: Private

		/// <summary>
		/// Both constants are shared by the group list and the string and number items; the other
		/// four group names are repeated as literals in both places, so renaming a group means
		/// changing every copy.
		/// </summary>
		private const string StringsGroupName = "Strings";
		private const string NumbersGroupName = "Numbers";

		#endregion

		/// <summary>
		/// Value type groups.
		/// </summary>
		public DataValueTypeGroupCollection Groups {
			get {
				// The list is built on first read and then cached in _groups; it is not derived
				// from the items, so adding a group here does not assign any item to it.
				return _groups ?? (_groups = InitializeGroups());
			}
		}
		
		private DataValueTypeGroupCollection _groups;

		#region Methods: Private

		/// <summary>
		/// Creates six groups in a fixed order; GetDataValueTypesByGroupName compares items against
		/// these names with a case-sensitive string.Equals, so a misspelled name leaves its group
		/// empty.
		/// </summary>
		private DataValueTypeGroupCollection InitializeGroups() {
			return new DataValueTypeGroupCollection {
				new DataValueTypeGroup(StringsGroupName),
				new DataValueTypeGroup(NumbersGroupName),
				new DataValueTypeGroup("Dates"),
				new DataValueTypeGroup("Dictionaries"),
				new DataValueTypeGroup("Others"),
				new DataValueTypeGroup("Advanced")
			};	
		}

		#endregion
		#region Methods: Protected

		/// <summary>
		/// Supplies the typed collection that the base Manager keeps its items in.
		/// </summary>
		protected override IManagerItemCollection<IManagerItem> CreateItemCollection() {
			return new DataValueTypeManagerItemCollection();
		}

		/// <summary>
		/// Calls the base first and then registers each built-in type, using the same GUID for UId
		/// and RealUId. TypeName must be a namespace-qualified class name that Type.GetType can
		/// resolve, because the Initialize*Instance methods create objects from it.
		/// IsPageSchemaParameterType marks the types offered for page schema parameters; here only
		/// Text, Integer, Float, Float1 to Float8, DateTime, Date, Time, Boolean and Guid set it to
		/// true.
		/// </summary>
		protected override void InitializeAllItemCollection(IManagerItemCollection<IManagerItem> items) {
			base.InitializeAllItemCollection(items);
			Add(new DataValueTypeManagerItem {
				UId = DataValueType.ShortTextDataValueTypeUId,
				RealUId = DataValueType.ShortTextDataValueTypeUId,
				Name = "ShortText",
				TypeName = "DorraVex.Core.ShortTextDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "ShortTextDataValueType.Caption"),
				GroupName = StringsGroupName,
				IsPageSchemaParameterType = false
			});

			Add(new DataValueTypeManagerItem {
				UId = DataValueType.MediumTextDataValueTypeUId,
				RealUId = DataValueType.MediumTextDataValueTypeUId,
				Name = "MediumText",
				TypeName = "DorraVex.Core.MediumTextDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "MediumTextDataValueType.Caption"),
				GroupName = StringsGroupName,
				IsPageSchemaParameterType = false
			});

			Add(new DataValueTypeManagerItem {
				UId = DataValueType.LongTextDataValueTypeUId,
				RealUId = DataValueType.LongTextDataValueTypeUId,
				Name = "LongText",
				TypeName = "DorraVex.Core.LongTextDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "LongTextDataValueType.Caption"),
				GroupName = StringsGroupName,
				IsPageSchemaParameterType = false
			});

			Add(new DataValueTypeManagerItem {
				UId = DataValueType.MaxSizeTextDataValueTypeUId,
				RealUId = DataValueType.MaxSizeTextDataValueTypeUId,
				Name = "MaxSizeText",
				TypeName = "DorraVex.Core.MaxSizeTextDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "MaxSizeTextDataValueType.Caption"),
				GroupName = StringsGroupName,
				IsPageSchemaParameterType = false
			});

			// Text is the only string type registered here with IsPageSchemaParameterType set to
			// true.
			Add(new DataValueTypeManagerItem {
				UId = DataValueType.TextDataValueTypeUId,
				RealUId = DataValueType.TextDataValueTypeUId,
				Name = "Text",
				TypeName = "DorraVex.Core.TextDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "TextDataValueType.Caption"),
				GroupName = StringsGroupName,
				IsPageSchemaParameterType = true
			});

			Add(new DataValueTypeManagerItem {
				UId = DataValueType.SecureTextDataValueTypeUId,
				RealUId = DataValueType.SecureTextDataValueTypeUId,
				Name = "SecureText",
				TypeName = "DorraVex.Core.SecureTextDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "SecureTextDataValueType.Caption"),
				GroupName = StringsGroupName,
				IsPageSchemaParameterType = false
			});

			Add(new DataValueTypeManagerItem {
				UId = DataValueType.HashTextDataValueTypeUId,
				RealUId = DataValueType.HashTextDataValueTypeUId,
				Name = "HashText",
				TypeName = "DorraVex.Core.HashTextDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "HashTextDataValueType.Caption"),
				GroupName = StringsGroupName,
				IsPageSchemaParameterType = false
			});

			// Name need not match the class: here it is "DBObjectName" for
			// DBObjectNameDataValueType, while the next item keeps the full class name;
			// GetGroupNameByType compares against Name, not TypeName.
			Add(new DataValueTypeManagerItem {
				UId = DataValueType.DbObjectNameDataValueTypeUId,
				RealUId = DataValueType.DbObjectNameDataValueTypeUId,
				Name = "DBObjectName",
				TypeName = "DorraVex.Core.DBObjectNameDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "DBObjectNameDataValueType.Caption"),
				GroupName = StringsGroupName,
				IsPageSchemaParameterType = false
			});

			Add(new DataValueTypeManagerItem {
				UId = DataValueType.MetaDataTextDataValueTypeUId,
				RealUId = DataValueType.MetaDataTextDataValueTypeUId,
				Name = "MetaDataTextDataValueType",
				TypeName = "DorraVex.Core.MetaDataTextDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "MetaDataTextDataValueType.Caption"),
				GroupName = StringsGroupName,
				IsPageSchemaParameterType = false
			});

			Add(new DataValueTypeManagerItem {
				UId = DataValueType.IntegerDataValueTypeUId,
				RealUId = DataValueType.IntegerDataValueTypeUId,
				Name = "Integer",
				TypeName = "DorraVex.Core.IntegerDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "IntegerDataValueType.Caption"),
				GroupName = NumbersGroupName,
				IsPageSchemaParameterType = true
			});

			// Float stays registered under its own UId, but GetInstanceByName maps the name
			// "Float" to Float2, so GetInstanceByName("Float") never returns this item's instance;
			// GetDataValueTypeClone("Float") still builds a FloatDataValueType.
			Add(new DataValueTypeManagerItem {
				UId = DataValueType.FloatDataValueTypeUId,
				RealUId = DataValueType.FloatDataValueTypeUId,
				Name = "Float",
				TypeName = "DorraVex.Core.FloatDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "FloatDataValueType.Caption"),
				GroupName = NumbersGroupName,
				IsPageSchemaParameterType = true
			});

			// Float1 to Float8 take literal GUIDs instead of DataValueType constants; of these,
			// GetDataValueTypeByValueType maps decimal values to Float2.
			Add(new DataValueTypeManagerItem {
				UId = new Guid("{07BA84CE-0BF7-44B4-9F2C-7B15032EB98C}"),
				RealUId = new Guid("{07BA84CE-0BF7-44B4-9F2C-7B15032EB98C}"),
				Name = "Float1",
				TypeName = "DorraVex.Core.Float1DataValueType",
				Caption = new LocalizableString("DorraVex.Core", "Float1DataValueType.Caption"),
				GroupName = NumbersGroupName,
				IsPageSchemaParameterType = true
			});

			Add(new DataValueTypeManagerItem {
				UId = new Guid("{5CC8060D-6D10-4773-89FC-8C12D6F659A6}"),
				RealUId = new Guid("{5CC8060D-6D10-4773-89FC-8C12D6F659A6}"),
				Name = "Float2",
				TypeName = "DorraVex.Core.Float2DataValueType",
				Caption = new LocalizableString("DorraVex.Core", "Float2DataValueType.Caption"),
				GroupName = NumbersGroupName,
				IsPageSchemaParameterType = true
			});

			Add(new DataValueTypeManagerItem {
				UId = new Guid("{3F62414E-6C25-4182-BCEF-A73C9E396F31}"),
				RealUId = new Guid("{3F62414E-6C25-4182-BCEF-A73C9E396F31}"),
				Name = "Float3",
				TypeName = "DorraVex.Core.Float3DataValueType",
				Caption = new LocalizableString("DorraVex.Core", "Float3DataValueType.Caption"),
				GroupName = NumbersGroupName,
				IsPageSchemaParameterType = true
			});

			Add(new DataValueTypeManagerItem {
				UId = new Guid("{FF22E049-4D16-46EE-A529-92D8808932DC}"),
				RealUId = new Guid("{FF22E049-4D16-46EE-A529-92D8808932DC}"),
				Name = "Float4",
				TypeName = "DorraVex.Core.Float4DataValueType",
				Caption = new LocalizableString("DorraVex.Core", "Float4DataValueType.Caption"),
				GroupName = NumbersGroupName,
				IsPageSchemaParameterType = true
			});

			Add(new DataValueTypeManagerItem {
				UId = new Guid("{A4AAF398-3531-4A0D-9D75-A587F5B5B59E}"),
				RealUId = new Guid("{A4AAF398-3531-4A0D-9D75-A587F5B5B59E}"),
				Name = "Float8",
				TypeName = "DorraVex.Core.Float8DataValueType",
				Caption = new LocalizableString("DorraVex.Core", "Float8DataValueType.Caption"),
				GroupName = NumbersGroupName,
				IsPageSchemaParameterType = true
			});

			Add(new DataValueTypeManagerItem {
				UId = DataValueType.MoneyDataValueTypeUId,
				RealUId = DataValueType.MoneyDataValueTypeUId,
				Name = "Money",
				TypeName = "DorraVex.Core.MoneyDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "MoneyDataValueType.Caption"),
				GroupName = NumbersGroupName,
				IsPageSchemaParameterType = false
			});

			Add(new DataValueTypeManagerItem {
				UId = DataValueType.DateTimeDataValueTypeUId,
				RealUId = DataValueType.DateTimeDataValueTypeUId,
				Name = "DateTime",
				TypeName = "DorraVex.Core.DateTimeDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "DateTimeDataValueType.Caption"),
				GroupName = "Dates",
				IsPageSchemaParameterType = true
			});

			Add(new DataValueTypeManagerItem {
				UId = DataValueType.DateDataValueTypeUId,
				RealUId = DataValueType.DateDataValueTypeUId,
				Name = "Date",
				TypeName = "DorraVex.Core.DateDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "DateDataValueType.Caption"),
				GroupName = "Dates",
				IsPageSchemaParameterType = true
			});

			Add(new DataValueTypeManagerItem {
				UId = DataValueType.TimeDataValueTypeUId,
				RealUId = DataValueType.TimeDataValueTypeUId,
				Name = "Time",
				TypeName = "DorraVex.Core.TimeDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "TimeDataValueType.Caption"),
				GroupName = "Dates",
				IsPageSchemaParameterType = true
			});

			Add(new DataValueTypeManagerItem {
				UId = DataValueType.BooleanDataValueTypeUId,
				RealUId = DataValueType.BooleanDataValueTypeUId,
				Name = "Boolean",
				TypeName = "DorraVex.Core.BooleanDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "BooleanDataValueType.Caption"),
				GroupName = "Others",
				IsPageSchemaParameterType = true
			});

			// GetDataValueTypeByValueType resolves Stream values to this Image type, not to Binary
			// or File.
			Add(new DataValueTypeManagerItem {
				UId = new Guid("{FA6E6E49-B996-475e-A77E-73904E4C5A88}"),
				RealUId = new Guid("{FA6E6E49-B996-475e-A77E-73904E4C5A88}"),
				Name = "Image",
				TypeName = "DorraVex.Core.ImageDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "ImageDataValueType.Caption"),
				GroupName = "Others",
				IsPageSchemaParameterType = false
			});

			Add(new DataValueTypeManagerItem {
				UId = new Guid("{B039FEB0-EE7C-4884-8AA6-D6D45D84316F}"),
				RealUId = new Guid("{B039FEB0-EE7C-4884-8AA6-D6D45D84316F}"),
				Name = "ImageLookup",
				TypeName = "DorraVex.Core.ImageLookupDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "ImageLookupDataValueType.Caption"),
				GroupName = "Others",
				IsPageSchemaParameterType = false
			});

			Add(new DataValueTypeManagerItem {
				UId = new Guid("{BA40CFC5-F554-4c26-8F57-1BB29CF43C4E}"),
				RealUId = new Guid("{BA40CFC5-F554-4c26-8F57-1BB29CF43C4E}"),
				Name = "File",
				TypeName = "DorraVex.Core.FileDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "FileDataValueType.Caption"),
				GroupName = "Others",
				IsPageSchemaParameterType = false
			});

			Add(new DataValueTypeManagerItem {
				UId = new Guid("{DAFB71F9-EE9F-4e0b-A4D7-37AA15987155}"),
				RealUId = new Guid("{DAFB71F9-EE9F-4e0b-A4D7-37AA15987155}"),
				Name = "Color",
				TypeName = "DorraVex.Core.ColorDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "ColorDataValueType.Caption"),
				GroupName = "Others",
				IsPageSchemaParameterType = false
			});

			// GetDataValueTypeByValueType maps Guid values here; Guid and Boolean are the only
			// types in the Others group flagged for page schema parameters.
			Add(new DataValueTypeManagerItem {
				UId = DataValueType.GuidDataValueTypeUId,
				RealUId = DataValueType.GuidDataValueTypeUId,
				Name = "Guid",
				TypeName = "DorraVex.Core.GuidDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "GuidDataValueType.Caption"),
				GroupName = "Others",
				IsPageSchemaParameterType = true
			});

			Add(new DataValueTypeManagerItem {
				UId = DataValueType.BinaryDataValueTypeUId,
				RealUId = DataValueType.BinaryDataValueTypeUId,
				Name = "Binary",
				TypeName = "DorraVex.Core.BinaryDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "BinaryDataValueType.Caption"),
				GroupName = "Others",
				IsPageSchemaParameterType = false
			});

			// Lookup, MultiLookup and ValueList make up the Dictionaries group, and none of them
			// is flagged for page schema parameters.
			Add(new DataValueTypeManagerItem {
				UId = DataValueType.LookupDataValueTypeUId,
				RealUId = DataValueType.LookupDataValueTypeUId,
				Name = "Lookup",
				TypeName = "DorraVex.Core.LookupDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "LookupDataValueType.Caption"),
				GroupName = "Dictionaries",
				IsPageSchemaParameterType = false
			});

			Add(new DataValueTypeManagerItem {
				UId = new Guid("{79D9399A-EE94-4E0D-ADAB-4998718864E9}"),
				RealUId = new Guid("{79D9399A-EE94-4E0D-ADAB-4998718864E9}"),
				Name = "MultiLookup",
				TypeName = "DorraVex.Core.MultiLookupDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "MultiLookupDataValueType.Caption"),
				GroupName = "Dictionaries",
				IsPageSchemaParameterType = false
			});

			// GetDataValueTypeByValueType reaches this type only for the exact type System.Enum,
			// not for a concrete enum type.
			Add(new DataValueTypeManagerItem {
				UId = new Guid("{190EB54A-5B4C-4A2A-8DDA-8D0558CDA835}"),
				RealUId = new Guid("{190EB54A-5B4C-4A2A-8DDA-8D0558CDA835}"),
				Name = "ValueList",
				TypeName = "DorraVex.Core.ValueListDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "ValueListDataValueType.Caption"),
				GroupName = "Dictionaries",
				IsPageSchemaParameterType = false
			});

			// typeof(object) maps to this type in GetDataValueTypeByValueType; matching there is
			// exact, so it does not serve as a fallback for other types.
			Add(new DataValueTypeManagerItem {
				UId = new Guid("{84ED6865-9692-4c98-AAED-4D15B96A95C2}"),
				RealUId = new Guid("{84ED6865-9692-4c98-AAED-4D15B96A95C2}"),
				Name = "Object",
				TypeName = "DorraVex.Core.ObjectDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "ObjectDataValueType.Caption"),
				GroupName = "Advanced",
				IsPageSchemaParameterType = false
			});

			Add(new DataValueTypeManagerItem {
				UId = DataValueType.LocalizableStringDataValueTypeUId,
				RealUId = DataValueType.LocalizableStringDataValueTypeUId,
				Name = "LocalizableStringDataValueType",
				TypeName = "DorraVex.Core.LocalizableStringDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "LocalizableStringDataValueType.Caption"),
				GroupName = "Advanced",
				IsPageSchemaParameterType = false
			});

			Add(new DataValueTypeManagerItem {
				UId = new Guid("{C53357F7-6BC7-49E9-BEB0-98C13D055095}"),
				RealUId = new Guid("{C53357F7-6BC7-49E9-BEB0-98C13D055095}"),
				Name = "LocalizableImageDataValueType",
				TypeName = "DorraVex.Core.LocalizableImageDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "LocalizableImageDataValueType.Caption"),
				GroupName = "Advanced",
				IsPageSchemaParameterType = false
			});

			Add(new DataValueTypeManagerItem {
				UId = new Guid("{E252D04B-D975-4fd2-B897-DCECE3BEA433}"),
				RealUId = new Guid("{E252D04B-D975-4fd2-B897-DCECE3BEA433}"),
				Name = "UnitDataValueType",
				TypeName = "DorraVex.Core.UnitDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "UnitDataValueType.Caption"),
				GroupName = "Advanced",
				IsPageSchemaParameterType = false
			});

			Add(new DataValueTypeManagerItem {
				UId = new Guid("{EBD85D37-0ABF-4BBF-BB32-97DC3DFFCC8C}"),
				RealUId = new Guid("{EBD85D37-0ABF-4BBF-BB32-97DC3DFFCC8C}"),
				Name = "EntityDataValueType",
				TypeName = "DorraVex.Core.EntityDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "EntityDataValueType.Caption"),
				GroupName = "Advanced",
				IsPageSchemaParameterType = false
			});

			Add(new DataValueTypeManagerItem {
				UId = DataValueType.EntityColumnMappingCollectionDataValueTypeUId,
				RealUId = DataValueType.EntityColumnMappingCollectionDataValueTypeUId,
				Name = "EntityColumnMappingCollectionDataValueType",
				TypeName = "DorraVex.Core.EntityColumnMappingCollectionDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "EntityColumnMappingCollectionDataValueType.Caption"),
				GroupName = "Advanced",
				IsPageSchemaParameterType = false
			});

			Add(new DataValueTypeManagerItem {
				UId = DataValueType.EntityCollectionDataValueTypeUId,
				RealUId = DataValueType.EntityCollectionDataValueTypeUId,
				Name = "EntityCollectionDataValueType",
				TypeName = "DorraVex.Core.EntityCollectionDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "EntityCollectionDataValueType.Caption"),
				GroupName = "Advanced",
				IsPageSchemaParameterType = false
			});

			Add(new DataValueTypeManagerItem {
				UId = DataValueType.LocalizableParameterValuesListDataValueTypeUId,
				RealUId = DataValueType.LocalizableParameterValuesListDataValueTypeUId,
				Name = "LocalizableParameterValuesListDataValueType",
				TypeName = "DorraVex.Core.LocalizableParameterValuesListDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "LocalizableParameterValuesListDataValueType.Caption"),
				GroupName = "Advanced",
				IsPageSchemaParameterType = false
			});

			// The last three items read Name from constants on their own classes and leave
			// IsPageSchemaParameterType unset, so it keeps the bool default, false.
			Add(new DataValueTypeManagerItem {
				UId = DataValueType.ObjectListDataValueTypeUId,
				RealUId = DataValueType.ObjectListDataValueTypeUId,
				Name = ObjectListDataValueType.ObjectListDataValueTypeName,
				TypeName = "DorraVex.Core.ObjectListDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "ObjectListDataValueType.Caption"),
				GroupName = "Advanced",
			});

			Add(new DataValueTypeManagerItem {
				UId = DataValueType.CompositeObjectListDataValueTypeUId,
				RealUId = DataValueType.CompositeObjectListDataValueTypeUId,
				Name = CompositeObjectListDataValueType.CompositeObjectListDataValueTypeName,
				TypeName = "DorraVex.Core.CompositeObjectListDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "CompositeObjectListDataValueType.Caption"),
				GroupName = "Advanced",
			});

			Add(new DataValueTypeManagerItem {
				UId = DataValueType.FileLocatorDataValueTypeUId,
				RealUId = DataValueType.FileLocatorDataValueTypeUId,
				Name = FileLocatorDataValueType.FileLocatorDataValueTypeName,
				TypeName = "DorraVex.Core.FileLocatorDataValueType",
				Caption = new LocalizableString("DorraVex.Core", "FileLocatorDataValueType.Caption"),
				GroupName = "Advanced",
			});
		}

		/// <summary>
		/// Resolves TypeName with Type.GetType and calls a constructor that accepts this manager,
		/// so each registered class needs such a constructor. The new object is stored on the item
		/// and given the item as ManagerItem before it is returned. If the name does not resolve,
		/// Type.GetType returns null and Activator.CreateInstance throws ArgumentNullException.
		/// </summary>
		protected override DataValueType InitializeInstance(DataValueTypeManagerItem item) {
			var dataValueType = (DataValueType)Activator.CreateInstance(Type.GetType(item.TypeName), this);
			item.Instance = dataValueType;
			item.Instance.ManagerItem = item;
			return dataValueType;
		}

		/// <summary>
		/// Uses the same creation path as InitializeInstance but sets the back-link only when the
		/// created object is non-null; FindDataValueTypeByType uses this variant for items whose
		/// SafeInstance is null.
		/// </summary>
		protected override DataValueType InitializeSafeInstance(DataValueTypeManagerItem item) {
			var dataValueType = (DataValueType)Activator.CreateInstance(Type.GetType(item.TypeName), this);
			item.Instance = dataValueType;
			if (dataValueType != null) {
				item.Instance.ManagerItem = item;
			}
			return dataValueType;
		}

		#endregion
		#region Methods: Public

		/// <summary>
		/// Get data value type instance by their name.
		/// </summary>
		/// <param name="name">DataValueType name.</param>
		/// <returns>DataValueType instance.</returns>
		public override DataValueType GetInstanceByName(string name) {
			// A request for "Float" is answered with the Float2 instance, so
			// GetInstanceByName("Float") behaves like GetInstanceByName("Float2"); other names
			// pass to the base lookup unchanged.
			if (name == "Float") {
				name = "Float2";
			}
			return base.GetInstanceByName(name);
		}

		/// <summary>
		/// Creates a new instance of the data value type by its name, not shared with the manager's item.
		/// </summary>
		/// <param name="name">DataValueType name.</param>
		/// <returns>New DataValueType instance.</returns>
		public DataValueType GetDataValueTypeClone(string name) {
			// The item keeps its own instance; the new one only links back to the item.
			DataValueTypeManagerItem item = GetItemByName(name);
			// Builds a fresh object on every call, as InitializeInstance does, but does not store
			// it on the item; there is no "Float" redirect here, so "Float" yields a
			// FloatDataValueType.
			var dataValueType = (DataValueType)Activator.CreateInstance(Type.GetType(item.TypeName), this);
			dataValueType.ManagerItem = item;
			return dataValueType;
		}

		/// <summary>
		/// Get instance by type.
		/// </summary>
		/// <param name="type">Instance type.</param>
		/// <returns>Found instance type. If data value type not defined in manager items - null.</returns>
		public DataValueType FindDataValueTypeByType(Type type) {
			// Matches on instance.ValueType, the CLR type the data value type holds, rather than
			// on its class, and returns the first item in GetItems order whose instance matches.
			// Items without an instance are created along the way, so a single search can leave
			// many items initialized. Returns null when nothing matches, whereas
			// GetDataValueTypeByType throws.
			foreach (DataValueTypeManagerItem item in GetItems()) {
				DataValueType instance = item.SafeInstance;
				if (instance == null) {
					// InitializeSafeInstance stores the new object on item.Instance, which is why
					// the result is read back from the item rather than taken from the return
					// value.
					this.InitializeSafeInstance(item);
					instance = item.Instance;
				}
				if (instance != null && type == instance.ValueType) {
					return instance;
				}
			}
			return null;
		}

		/// <summary>
		/// Get instance by type.
		/// </summary>
		/// <param name="type">Instance class.</param>
		/// <returns>Value type instance.</returns>
		public DataValueType GetDataValueTypeByType(Type type) {
			// Compares the exact runtime class with ==, so a subclass of a registered type does
			// not match. Unlike FindDataValueTypeByType, it reads item.Instance and builds any
			// missing instance with InitializeInstance.
			foreach (DataValueTypeManagerItem item in GetItems()) {
				DataValueType instance = item.Instance;
				if (instance == null) {
					this.InitializeInstance(item);
					instance = item.Instance;
				}
				if (instance != null && type == instance.GetType()) {
					return instance;
				}
			}
			// Reached only after every item has been checked; the exception carries type.Name as
			// its message argument.
			throw new ItemNotFoundException(
				new LocalizableString("DorraVex.Core", "DataValueTypeManager.Exception.ItemByTypeNotFound"),
				new string[] { type.Name });
		}

		/// <summary>
		/// Get instance by value type.
		/// </summary>
		/// <param name="valueType">DataValueType class.</param>
		/// <returns>Value type instance.</returns>
		public DataValueType GetDataValueTypeByValueType(System.Type valueType) {
			// Maps a CLR type to one fixed data value type class by exact equality, then looks
			// that class up through GetDataValueTypeByType. For example, string yields
			// MaxSizeTextDataValueType rather than TextDataValueType, decimal yields
			// Float2DataValueType and int yields IntegerDataValueType. A MemoryStream or a
			// concrete enum type matches no branch, because derived types are not considered.
			System.Type instanceType = null;
			if (valueType == typeof(string)) {
				instanceType = typeof(MaxSizeTextDataValueType);
			}
			else if (valueType == typeof(int)) {
				instanceType = typeof(IntegerDataValueType);
			}
			else if (valueType == typeof(decimal)) {
				instanceType = typeof(Float2DataValueType);
			}
			else if (valueType == typeof(DateTime)) {
				instanceType = typeof(DateTimeDataValueType);
			}
			else if (valueType == typeof(bool)) {
				instanceType = typeof(BooleanDataValueType);
			}
			else if (valueType == typeof(Stream)) {
				instanceType = typeof(ImageDataValueType);
			}
			else if (valueType == typeof(Color)) {
				instanceType = typeof(ColorDataValueType);
			}
			else if (valueType == typeof(Guid)) {
				instanceType = typeof(GuidDataValueType);
			}
			else if (valueType == typeof(Enum)) {
				instanceType = typeof(ValueListDataValueType);
			}
			else if (valueType == typeof(LocalizableString)) {
				instanceType = typeof(LocalizableStringDataValueType);
			}
			else if (valueType == typeof(LocalizableImage)) {
				instanceType = typeof(LocalizableImageDataValueType);
			}
			else if (valueType == typeof(Entity)) {
				instanceType = typeof(EntityDataValueType);
			}
			else if (valueType == typeof(EntityColumnMappingCollection)) {
				instanceType = typeof(EntityColumnMappingCollectionDataValueType);
			}
			else if (valueType == typeof(object)) {
				instanceType = typeof(ObjectDataValueType);
			}
			else if (valueType == typeof(EntityCollection)) {
				instanceType = typeof(EntityCollectionDataValueType);
			}
			else if (valueType == typeof(IObjectList)) {
				instanceType = typeof(ObjectListDataValueType);
			}
			else if (valueType == typeof(ICompositeObjectList<ICompositeObject>)) {
				instanceType = typeof(CompositeObjectListDataValueType);
			}
			else if (valueType == typeof(IFileLocator)) {
				instanceType = typeof(FileLocatorDataValueType);
			}
			// instanceType stays null for any unlisted type, such as long, double or
			// Nullable<Guid>, and that case throws ItemNotFoundException naming valueType.
			if (instanceType != null) {
				return GetDataValueTypeByType(instanceType);
			}
			throw new ItemNotFoundException(
				new LocalizableString("DorraVex.Core", "DataValueTypeManager.Exception.ItemByTypeNotFound"),
				new string[] { valueType.Name});				
		}

		/// <summary>
		/// Gets the collection of valueTypes with the specified group.
		/// </summary>
		/// <param name="groupName">Specified group name.</param>
		/// <returns>Collection of valueTypes with the specified group.</returns>
		public Collection<DataValueType> GetDataValueTypesByGroupName(string groupName) {
			// Collects each item whose GroupName equals groupName exactly and case-sensitively. It
			// takes the item's existing Instance, or asks GetInstanceByUId for one when there is
			// none. An unknown group name gives an empty collection.
			var result = new Collection<DataValueType>();
			foreach (DataValueTypeManagerItem item in GetItems()) {
				// Only the string is compared, so an item whose GroupName names a group absent
				// from Groups is still returned for that name.
				if (string.Equals(item.GroupName, groupName)) {
					result.Add(item.Instance ?? GetInstanceByUId(item.UId));
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the name of the group to which the specified type belongs.
		/// </summary>
		/// <param name="type">Specified type.</param>
		/// <returns>Name of the group to which belongs specified type.</returns>
		public string GetGroupNameByType(DataValueType type) {
			// Compares item.Name with the DataValueType's Name, not with its class, and returns
			// the group of the first matching item, or null when no item has that name.
			foreach (DataValueTypeManagerItem item in GetItems()) {
				if (item.Name == type.Name) {
					return item.GroupName;
				}
			}
			return null;
		}

		#endregion

	}

	#endregion

}
