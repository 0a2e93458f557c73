/*
 * Describes one dependency of a client unit schema on another schema, given by SchemaUId and the
 * name of the manager that owns that schema, plus a collection that keeps such dependencies under
 * unique names. Values are read one property at a time through ApplyMetaDataValue and written
 * through WriteMetaData under the private key constants, which the design-mode attributes also
 * reference. The collection attaches each inserted dependency to its parent schema and stamps a
 * missing origin. It detaches dependencies on removal, and both types clone by building fresh
 * copies through their copy constructors.
 */
namespace DorraVex.Core
{
	using System;

	using DorraVex.Common;

	///<summary>Представляет метаописание зависимости на схему клиентского юнита.</summary>
	[DesignModeClass(DefNamePrefix = "Dependency")]
	[DesignModeGroup(Name = "General", Position = 1)]
	[DesignModeProperty(Name = "Name", Group = "General", Position = 1, IsRequired = true,
		AllowEditInherited = false)]
	[DesignModeProperty(Name = "SchemaUId", Group = "General", Position = 2,
		UsageType = DesignModeUsageType.General, IsRequired = true, MetaPropertyName = SchemaUIdPropertyName,
		ValuesProvider = "ClientUnitSchemaProvider", AllowEditInherited = false)]
	[DesignModeProperty(Name = "ManagerName", Group = "General", UsageType = DesignModeUsageType.None, IsRequired = true,
		MetaPropertyName = ManagerNamePropertyName)]
	[MetaType("{F1C1ABD8-EA1A-4B10-AF7A-78EDFC1C6991}")]
	public class ClientUnitSchemaDependency : MetaItem
	{
		#region Constants: Private

		/// <summary>Имя свойства UId схемы зависимости.</summary>
		private const string SchemaUIdPropertyName = "HW1";

		/// <summary>Имя свойства менеджера зависимости.</summary>
		private const string ManagerNamePropertyName = "HW2";

		#endregion

		#region Fields: Private

		/// <summary>Имя менеджера.</summary>
		private string _managerName;

		#endregion

		#region Constructors: Public

		///<summary>Инициализируется новый экземпляр класса <see cref="ClientUnitSchemaDependency"/>.</summary>
		public ClientUnitSchemaDependency()
		{ }

		///<summary>Инициализируется новый экземпляр класса <see cref="ClientUnitSchemaDependency"/>.</summary>
		public ClientUnitSchemaDependency(ClientUnitSchemaDependency source) : base(source)
		{
			// The base copy runs first. ManagerName passes through its setter again, and the
			// source value is accepted because the source getter only yields a validated name or
			// the default.
			SchemaUId = source.SchemaUId;
			ManagerName = source.ManagerName;
			// The copy stays attached to the same parent schema object as the source.
			ParentMetaSchema = source.ParentMetaSchema;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// UId схемы от которой зависит схема на клиентском юните.</summary>
		public Guid SchemaUId { get; set; }

		/// <summary>
		/// Имя класса менеджера схемы.
		/// Разрешённые значения: "EntitySchemaManager", "ClientUnitSchemaManager" и "SourceCodeSchemaManager".
		/// </summary>
		public string ManagerName
		{
			// An unset name reads as ClientUnitSchemaManager, so callers and WriteMetaData never
			// see null here.
			get => _managerName ?? "ClientUnitSchemaManager";
			set
			{
				// Two names are matched by prefix and one exactly: for example
				// "EntitySchemaManagerX" passes, while "SourceCodeSchemaManagerX" throws.
				if (!value.StartsWith("ClientUnitSchemaManager") &&
					!value.StartsWith("EntitySchemaManager") &&
					value != "SourceCodeSchemaManager")
				{
					throw new ArgumentException();
				}

				// Accepted names are interned, so dependencies naming the same manager share one
				// string instance.
				_managerName = string.Intern(value);
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Запись свойств объекта через <see cref="DataReader"/>
		/// </summary>
		protected override void ApplyMetaDataValue(DataReader reader)
		{
			// Inherited keys are handled by the base call first. Any key other than this type's
			// two falls through the switch untouched.
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName)
			{
				case SchemaUIdPropertyName:
					SchemaUId = reader.GetGuidValue();
					break;
				case ManagerNamePropertyName:
					// Stored names go through the validating setter, so an unknown manager name in
					// metadata raises ArgumentException while loading.
					ManagerName = reader.GetStringValue();
					break;
			}
		}

		#endregion

		#region Methods: Public

		///<inheritdoc />
		public override void WriteMetaData(DataWriter writer)
		{
			base.WriteMetaData(writer);
			// Keys and value types here must mirror the cases in ApplyMetaDataValue, or the value
			// is lost on the next read.
			writer.WriteValue(SchemaUIdPropertyName, SchemaUId, Guid.Empty);
			writer.WriteValue(ManagerNamePropertyName, ManagerName, string.Empty);
		}

		///<inheritdoc />
		public override object Clone()
		{
			return new ClientUnitSchemaDependency(this);
		}

		#endregion
	}

	///<summary>Коллекция объектов класса <see cref="ClientUnitSchemaDependency"/>.</summary>
	[MetaType("{42FFC39E-36AB-467A-B0A6-520E22D9261E}")]
	public class ClientUnitSchemaDependencyCollection : UniqueNameMetaItemCollection<ClientUnitSchemaDependency>,
		ICloneable
	{
		#region Constructors: Public

		///<summary>Инициализируется новый экземпляр класса <see cref="ClientUnitSchemaDependencyCollection"/>.</summary>
		public ClientUnitSchemaDependencyCollection()
		{ }

		///<summary>Инициализируется новый экземпляр класса <see cref="ClientUnitSchemaDependencyCollection"/>.</summary>
		public ClientUnitSchemaDependencyCollection(ClientUnitSchemaDependencyCollection source)
		{
			// The parent is set before any Add, so InsertItem can fall back to it for copies whose
			// own parent is null.
			ParentMetaSchema = source.ParentMetaSchema;
			foreach (ClientUnitSchemaDependency schemaDependency in source)
			{
				// Each source item is copied, so the new collection shares no item objects with
				// the source.
				Add(new ClientUnitSchemaDependency(schemaDependency));
			}
		}

		#endregion

		#region Methods: Protected

		///<inheritdoc />
		protected override void InsertItem(int index, ClientUnitSchemaDependency item)
		{
			// Items keep an existing parent; only unattached ones take the collection's parent.
			if (item.ParentMetaSchema == null)
			{
				item.ParentMetaSchema = ParentMetaSchema;
			}
			// An item with no creation origin gets the parent schema's UId as both created and
			// modified marker, so a dependency first added in schema S carries S.UId twice. Items
			// that already have an origin keep it.
			if (GuidUtilities.IsEmpty(item.CreatedInSchemaUId))
			{
				item.CreatedInSchemaUId = item.ModifiedInSchemaUId = ParentMetaSchema.UId;
			}
			base.InsertItem(index, item);
		}

		///<inheritdoc />
		protected override void RemoveItem(int index)
		{
			// The item is fetched before the base removal because the index no longer refers to it
			// afterwards.
			ClientUnitSchemaDependency item = this[index];
			base.RemoveItem(index);
			// Clearing the parent lets the removed dependency be inserted into another collection
			// later and adopt that collection's parent.
			item.ParentMetaSchema = null;
		}

		#endregion

		#region Methods: Public

		///<inheritdoc/>
		public object Clone()
		{
			return new ClientUnitSchemaDependencyCollection(this);
		}

		#endregion
	}
}
