/*
 * Keeps the per-operation event settings of an entity schema (add, save, update, delete, load and
 * column value events) and carries each event's IsProcessEventHandler flag through metadata. Every
 * event object is created lazily by its property getter, so the read, write and reflection paths
 * can touch any event without null checks. ApplyMetaDataValue and WriteMetaData map each flag to a
 * short key constant, and both must use the same key for the same event. The class-level
 * DesignModeEvent attributes tie each event's name to its group, position, usage type and key, and
 * GetEventsDictionary uses those attribute names to find the matching properties by reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DorraVex.Common;

namespace DorraVex.Core.Entities
{
	#region Attributes: DesignModeGroup

	// Groups declared here are the Group values the DesignModeEvent attributes below refer to, so
	// a renamed group must be renamed in every event that uses it.
	[DesignModeGroup(Name = "Add", Position = 1)]
	[DesignModeGroup(Name = "Save", Position = 2)]
	[DesignModeGroup(Name = "Update", Position = 3)]
	[DesignModeGroup(Name = "Delete", Position = 4)]
	[DesignModeGroup(Name = "Load", Position = 5)]
	[DesignModeGroup(Name = "ColumnValue", Position = 6)]

	#endregion Attributes: DesignModeGroup

	#region Attributes: DesignModeEvent

	[DesignModeEvent(Name = "Inserting", Group = "Add", Position = 1,
		UsageType = DesignModeUsageType.General,
		MetaPropertyName = InsertingIsProcessEventHandlerPropertyName)]
	[DesignModeEvent(Name = "Inserted", Group = "Add", Position = 2,
		UsageType = DesignModeUsageType.General,
		MetaPropertyName = InsertedIsProcessEventHandlerPropertyName)]
	[DesignModeEvent(Name = "Validating", Group = "Save", Position = 2,
		UsageType = DesignModeUsageType.General,
		MetaPropertyName = ValidatingIsProcessEventHandlerPropertyName)]
	[DesignModeEvent(Name = "Saving", Group = "Save", Position = 3,
		UsageType = DesignModeUsageType.General,
		MetaPropertyName = SavingIsProcessEventHandlerPropertyName)]
	[DesignModeEvent(Name = "Saved", Group = "Save", Position = 4,
		UsageType = DesignModeUsageType.General,
		MetaPropertyName = SavedIsProcessEventHandlerPropertyName)]
	[DesignModeEvent(Name = "SaveError", Group = "Save", Position = 5,
		UsageType = DesignModeUsageType.General,
		MetaPropertyName = SaveErrorIsProcessEventHandlerPropertyName)]
	[DesignModeEvent(Name = "Updating", Group = "Update", Position = 6,
		UsageType = DesignModeUsageType.General,
		MetaPropertyName = UpdatingIsProcessEventHandlerPropertyName)]
	[DesignModeEvent(Name = "Updated", Group = "Update", Position = 7,
		UsageType = DesignModeUsageType.General,
		MetaPropertyName = UpdatedIsProcessEventHandlerPropertyName)]
	[DesignModeEvent(Name = "Deleting", Group = "Delete", Position = 8,
		UsageType = DesignModeUsageType.General,
		MetaPropertyName = DeletingIsProcessEventHandlerPropertyName)]
	[DesignModeEvent(Name = "Deleted", Group = "Delete", Position = 9,
		UsageType = DesignModeUsageType.General,
		MetaPropertyName = DeletedIsProcessEventHandlerPropertyName)]
	[DesignModeEvent(Name = "DefColumnValuesSet", Group = "Load", Position = 10,
		UsageType = DesignModeUsageType.General,
		MetaPropertyName = DefColumnValuesSetIsProcessEventHandlerPropertyName)]
	[DesignModeEvent(Name = "Loading", Group = "Load", Position = 11,
		UsageType = DesignModeUsageType.General,
		MetaPropertyName = LoadingIsProcessEventHandlerPropertyName)]
	[DesignModeEvent(Name = "Loaded", Group = "Load", Position = 12,
		UsageType = DesignModeUsageType.General,
		MetaPropertyName = LoadedIsProcessEventHandlerPropertyName)]
	// ===== Column value events =====
	[DesignModeEvent(Name = "ColumnValueChanging", Group = "ColumnValue", Position = 13,
		UsageType = DesignModeUsageType.None,
		MetaPropertyName = ColumnValueChangingIsProcessEventHandlerPropertyName)]
	[DesignModeEvent(Name = "ColumnValueChanged", Group = "ColumnValue", Position = 14,
		UsageType = DesignModeUsageType.None,
		MetaPropertyName = ColumnValueChangedIsProcessEventHandlerPropertyName)]
	[DesignModeEvent(Name = "ColumnBinaryValuePackageLoading", Group = "ColumnValue", Position = 15,
		UsageType = DesignModeUsageType.Advanced,
		MetaPropertyName = ColumnBinaryValuePackageLoadingIsProcessEventHandlerPropertyName)]

	#endregion Attributes: DesignModeEvent
	public class EntitySchemaEvents : MetaItem
	{

		#region Constants: private

		// Keys under which each event's IsProcessEventHandler flag is stored in metadata; the same
		// constants feed the attribute MetaPropertyName values, ApplyMetaDataValue and
		// WriteMetaData. Changing a value means metadata written with the old key is no longer
		// matched on read.
		private const string ColumnBinaryValuePackageLoadingIsProcessEventHandlerPropertyName =
			"FA1";
		private const string ColumnValueChangedIsProcessEventHandlerPropertyName =
			"FA2";
		private const string ColumnValueChangingIsProcessEventHandlerPropertyName =
			"FA3";
		private const string DeletedIsProcessEventHandlerPropertyName =
			"FA4";
		private const string DeletingIsProcessEventHandlerPropertyName =
			"FA5";
		private const string InsertedIsProcessEventHandlerPropertyName =
			"FA6";
		private const string InsertingIsProcessEventHandlerPropertyName =
			"FA7";
		private const string ItemDataXmlWrittenIsProcessEventHandlerPropertyName =
			"FA8";
		private const string LoadedIsProcessEventHandlerPropertyName =
			"FA9";
		private const string LoadingIsProcessEventHandlerPropertyName =
			"FA10";
		private const string SavedIsProcessEventHandlerPropertyName =
			"FA11";
		private const string SavingIsProcessEventHandlerPropertyName =
			"FA12";
		private const string UpdatedIsProcessEventHandlerPropertyName =
			"FA13";
		private const string UpdatingIsProcessEventHandlerPropertyName =
			"FA14";
		private const string ValidatingIsProcessEventHandlerPropertyName =
			"FA15";
		private const string SaveErrorIsProcessEventHandlerPropertyName =
			"FA16";
		private const string DefColumnValuesSetIsProcessEventHandlerPropertyName =
			"FA17";

		#endregion Constants: private

		#region Fields: private

		// Backing fields stay null until the matching property getter first runs; nothing else
		// assigns them except the property setters.
		private EntitySchemaEvent _columnBinaryValuePackageLoading;
		private EntitySchemaEvent _columnValueChanged;
		private EntitySchemaEvent _columnValueChanging;
		private EntitySchemaEvent _deleted;
		private EntitySchemaEvent _deleting;
		private EntitySchemaEvent _inserted;
		private EntitySchemaEvent _inserting;
		private EntitySchemaEvent _itemDataXmlWritten;
		private EntitySchemaEvent _loaded;
		private EntitySchemaEvent _loading;
		private EntitySchemaEvent _saved;
		private EntitySchemaEvent _saving;
		private EntitySchemaEvent _saveError;
		private EntitySchemaEvent _updated;
		private EntitySchemaEvent _updating;
		private EntitySchemaEvent _validating;
		private EntitySchemaEvent _defColumnValuesSet;

		#endregion Fields: private

		#region Constructors: public

		public EntitySchemaEvents()
		{
		}

		public EntitySchemaEvents(EntitySchemaEvents source)
		{
		}

		#endregion Constructors: public

		#region Properties: public

		// With a parent schema the name is rebuilt on each read and stored into base.Name, for
		// example a parent named "Account" gives "AccountEvents". Without a parent it returns
		// "Events" and leaves the stored name as it was.
		public override string Name
		{
			get
			{
				if (ParentMetaSchema != null) {
					return base.Name = ParentMetaSchema.Name + "Events";
				}
				return "Events";
			}
			// A stored value is only returned while there is no parent schema, since the getter
			// overwrites it otherwise.
			set => base.Name = value;
		}

		#region Events

		// Each event property follows the same pattern: the getter never returns null because it
		// creates and keeps an empty EntitySchemaEvent on first access, and the setter may store
		// null, which the next get replaces with a new instance.
		public EntitySchemaEvent ColumnBinaryValuePackageLoading {
			get => _columnBinaryValuePackageLoading ??
				   (_columnBinaryValuePackageLoading = new EntitySchemaEvent());
			set => _columnBinaryValuePackageLoading = value;
		}

		public EntitySchemaEvent ColumnValueChanged
		{
			get => _columnValueChanged ?? (_columnValueChanged = new EntitySchemaEvent());
			set => _columnValueChanged = value;
		}

		public EntitySchemaEvent ColumnValueChanging {
			get => _columnValueChanging ?? (_columnValueChanging = new EntitySchemaEvent());
			set => _columnValueChanging = value;
		}

		public EntitySchemaEvent Deleted
		{
			get => _deleted ?? (_deleted = new EntitySchemaEvent());
			set => _deleted = value;
		}

		public EntitySchemaEvent Deleting
		{
			get => _deleting ?? (_deleting = new EntitySchemaEvent());
			set => _deleting = value;
		}

		public EntitySchemaEvent Inserted
		{
			get => _inserted ?? (_inserted = new EntitySchemaEvent());
			set => _inserted = value;
		}

		public EntitySchemaEvent Inserting
		{
			get => _inserting ?? (_inserting = new EntitySchemaEvent());
			set => _inserting = value;
		}

		// This event has a metadata key and is read and written like the others, but no
		// DesignModeEvent attribute names it, so GetEventsDictionary and GetHandledEventNames do
		// not include it.
		public EntitySchemaEvent ItemDataXmlWritten
		{
			get => _itemDataXmlWritten ?? (_itemDataXmlWritten = new EntitySchemaEvent());
			set => _itemDataXmlWritten = value;
		}

		public EntitySchemaEvent Loaded
		{
			get => _loaded ?? (_loaded = new EntitySchemaEvent());
			set => _loaded = value;
		}

		public EntitySchemaEvent Loading
		{
			get => _loading ?? (_loading = new EntitySchemaEvent());
			set => _loading = value;
		}

		public EntitySchemaEvent Saved
		{
			get => _saved ?? (_saved = new EntitySchemaEvent());
			set => _saved = value;
		}

		public EntitySchemaEvent Saving
		{
			get => _saving ?? (_saving = new EntitySchemaEvent());
			set => _saving = value;
		}

		public EntitySchemaEvent SaveError
		{
			get => _saveError ?? (_saveError = new EntitySchemaEvent());
			set => _saveError = value;
		}

		public EntitySchemaEvent Updated
		{
			get => _updated ?? (_updated = new EntitySchemaEvent());
			set => _updated = value;
		}

		public EntitySchemaEvent Updating
		{
			get => _updating ?? (_updating = new EntitySchemaEvent());
			set => _updating = value;
		}

		public EntitySchemaEvent Validating
		{
			get => _validating ?? (_validating = new EntitySchemaEvent());
			set => _validating = value;
		}

		public EntitySchemaEvent DefColumnValuesSet
		{
			get => _defColumnValuesSet ?? (_defColumnValuesSet = new EntitySchemaEvent());
			set => _defColumnValuesSet = value;
		}

		#endregion Events

		#endregion Properties: public

		#region Methods: protected

		// Applies one metadata value per call, using the reader's current name to pick which
		// event's flag to set.
		protected override void ApplyMetaDataValue(DataReader reader)
		{
			// The base class gets the value first, so keys it handles are still processed. Any
			// name that matches none of the cases below is left to it alone.
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case ColumnBinaryValuePackageLoadingIsProcessEventHandlerPropertyName:
					// Reaching the event through its property creates it if needed, so a flag can
					// be applied before the event was ever touched.
					ColumnBinaryValuePackageLoading.IsProcessEventHandler = reader.GetBoolValue();
					break;
				case ColumnValueChangedIsProcessEventHandlerPropertyName:
					ColumnValueChanged.IsProcessEventHandler = reader.GetBoolValue();
					break;
				case ColumnValueChangingIsProcessEventHandlerPropertyName:
					ColumnValueChanging.IsProcessEventHandler = reader.GetBoolValue();
					break;
				case DeletedIsProcessEventHandlerPropertyName:
					Deleted.IsProcessEventHandler = reader.GetBoolValue();
					break;
				case DeletingIsProcessEventHandlerPropertyName:
					Deleting.IsProcessEventHandler = reader.GetBoolValue();
					break;
				case InsertedIsProcessEventHandlerPropertyName:
					Inserted.IsProcessEventHandler = reader.GetBoolValue();
					break;
				case InsertingIsProcessEventHandlerPropertyName:
					Inserting.IsProcessEventHandler = reader.GetBoolValue();
					break;
				case ItemDataXmlWrittenIsProcessEventHandlerPropertyName:
					ItemDataXmlWritten.IsProcessEventHandler = reader.GetBoolValue();
					break;
				case LoadedIsProcessEventHandlerPropertyName:
					Loaded.IsProcessEventHandler = reader.GetBoolValue();
					break;
				case LoadingIsProcessEventHandlerPropertyName:
					Loading.IsProcessEventHandler = reader.GetBoolValue();
					break;
				case SavedIsProcessEventHandlerPropertyName:
					Saved.IsProcessEventHandler = reader.GetBoolValue();
					break;
				case SavingIsProcessEventHandlerPropertyName:
					Saving.IsProcessEventHandler = reader.GetBoolValue();
					break;
				case SaveErrorIsProcessEventHandlerPropertyName:
					SaveError.IsProcessEventHandler = reader.GetBoolValue();
					break;
				case UpdatedIsProcessEventHandlerPropertyName:
					Updated.IsProcessEventHandler = reader.GetBoolValue();
					break;
				case UpdatingIsProcessEventHandlerPropertyName:
					Updating.IsProcessEventHandler = reader.GetBoolValue();
					break;
				case ValidatingIsProcessEventHandlerPropertyName:
					Validating.IsProcessEventHandler = reader.GetBoolValue();
					break;
				case DefColumnValuesSetIsProcessEventHandlerPropertyName:
					DefColumnValuesSet.IsProcessEventHandler = reader.GetBoolValue();
					break;
			}
		}

		#endregion Methods: protected

		#region Methods: internal

		// Builds a map from each DesignModeEvent attribute's Name to the property of the same
		// name, so the attribute Name must match a property name exactly. There are 16 such
		// attributes, so the map has 16 entries, and reading each property creates any event not
		// yet created. ToDictionary throws if two attributes share a Name.
		internal Dictionary<string, EntitySchemaEvent> GetEventsDictionary()
		{
			// The cast assumes the named property returns an EntitySchemaEvent.
			return GetType()
				.GetCustomAttributes()
				.OfType<DesignModeEventAttribute>()
				.ToDictionary(
					attribute => attribute.Name,
					attribute => (EntitySchemaEvent)ReflectionUtilities.GetPropertyValue(this, attribute.Name));
		}

		// Returns the names of events whose IsProcessEventHandler flag is set, for example
		// "Saving" and "Saved" when only those two flags are true.
		internal IEnumerable<string> GetHandledEventNames()
		{
			// The dictionary is built when this method is called, but the filter runs lazily, so
			// flags are read when the result is enumerated. Each enumeration reads them again from
			// the same event objects.
			return GetEventsDictionary()
				.Where(kvEvent => kvEvent.Value.IsProcessEventHandler)
				.Select(kvEvent => kvEvent.Key);
		}

		#endregion Methods: internal

		#region Methods: public

		// Writes the base metadata first and then one flag per event under the same keys that
		// ApplyMetaDataValue reads, 17 values in all, including ItemDataXmlWritten.
		public override void WriteMetaData(DataWriter writer)
		{
			base.WriteMetaData(writer);
			// Reading each property here creates any event that does not exist yet, so every key
			// is written even for events that were never set.
			writer.WriteValue(ColumnBinaryValuePackageLoadingIsProcessEventHandlerPropertyName,
				ColumnBinaryValuePackageLoading.IsProcessEventHandler, false);
			writer.WriteValue(ColumnValueChangedIsProcessEventHandlerPropertyName,
				ColumnValueChanged.IsProcessEventHandler, false);
			writer.WriteValue(ColumnValueChangingIsProcessEventHandlerPropertyName,
				ColumnValueChanging.IsProcessEventHandler, false);
			writer.WriteValue(DeletedIsProcessEventHandlerPropertyName,
				Deleted.IsProcessEventHandler, false);
			writer.WriteValue(DeletingIsProcessEventHandlerPropertyName,
				Deleting.IsProcessEventHandler, false);
			writer.WriteValue(InsertedIsProcessEventHandlerPropertyName,
				Inserted.IsProcessEventHandler, false);
			writer.WriteValue(InsertingIsProcessEventHandlerPropertyName,
				Inserting.IsProcessEventHandler, false);
			writer.WriteValue(ItemDataXmlWrittenIsProcessEventHandlerPropertyName,
				ItemDataXmlWritten.IsProcessEventHandler, false);
			writer.WriteValue(LoadedIsProcessEventHandlerPropertyName,
				Loaded.IsProcessEventHandler, false);
			writer.WriteValue(LoadingIsProcessEventHandlerPropertyName,
				Loading.IsProcessEventHandler, false);
			writer.WriteValue(SavedIsProcessEventHandlerPropertyName,
				Saved.IsProcessEventHandler, false);
			writer.WriteValue(SavingIsProcessEventHandlerPropertyName,
				Saving.IsProcessEventHandler, false);
			writer.WriteValue(SaveErrorIsProcessEventHandlerPropertyName,
				SaveError.IsProcessEventHandler, false);
			writer.WriteValue(UpdatedIsProcessEventHandlerPropertyName,
				Updated.IsProcessEventHandler, false);
			writer.WriteValue(UpdatingIsProcessEventHandlerPropertyName,
				Updating.IsProcessEventHandler, false);
			writer.WriteValue(ValidatingIsProcessEventHandlerPropertyName,
				Validating.IsProcessEventHandler, false);
			writer.WriteValue(DefColumnValuesSetIsProcessEventHandlerPropertyName,
				DefColumnValuesSet.IsProcessEventHandler, false);
		}

		public override object Clone()
		{
			return new EntitySchemaEvents(this);
		}

		#endregion Methods: public

	}
}
