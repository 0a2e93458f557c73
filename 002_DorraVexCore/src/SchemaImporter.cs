/*
 * Converts schemas between database records and a JSON text form, in both directions. Export reads
 * a SysSchema row and writes its header fields to a JSON writer, then its source content (which
 * kinds depend on the manager name), its metadata, its localizable values and its properties, and
 * finally indents the result. Import reverses this: GetSchemaDataDescriptor parses the text into a
 * SchemaDataDescriptor, which holds an unsaved SysSchema plus resources, localizable values,
 * properties and content. ImportSchemaToWorkspaceByPackageId then chooses the extending or the
 * plain path and looks for an existing record in the current workspace. ImportSchema saves the
 * row, registers it with its schema manager, replaces localized data, properties and sources, and
 * saves the schema. The row is saved first so that its Id exists before the dependent data that
 * refers to it is written.
 */
namespace DorraVex.Core
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Collections;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.IO;
	using System.Reflection;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Common.Culture;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Culture;
	using DorraVex.Core.DB;
	using DorraVex.Core.DesignMode;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process;
	using Newtonsoft.Json;
	using DorraVex.IO;
	using Column = DorraVex.Core.DB.Column;
	using QueryParameter = DorraVex.Core.DB.QueryParameter;
	using IDataWriter = DorraVex.Common.Data.IDataWriter;
	using Json = DorraVex.Common.Json.Json;
	using DorraVex.Core.DI;
	using DorraVex.Core.Packages;
	using DorraVex.Common.IO;

	#endregion

	/// <summary>
	/// Schema importer.
	/// </summary>
	public class SchemaImporter : ISchemaImporter
	{
		#region Fields: Private

		/// <summary>
		/// System user connection.
		/// </summary>
		private readonly SystemUserConnection _systemUserConnection;

		/// <summary>
		/// Used only by SaveSchemaContent to get the content saver. The static export path builds
		/// its own DesignModeFactory instead.
		/// </summary>
		private readonly IDesignModeFactory _designModeFactory;

		/// <summary>
		/// Static, so one wrapper is shared by every instance. It is filled lazily through
		/// DirectoryWrapper.
		/// </summary>
		private static IDirectory _directoryWrapper;

		#endregion

		#region Constructors: Internal

		/// <summary>
		/// Both dependencies are required; CheckArgumentNull rejects a null for either before any
		/// field is set.
		/// </summary>
		internal SchemaImporter(SystemUserConnection systemUserConnection, IDesignModeFactory designModeFactory)
		{
			ValidateUtilities.CheckArgumentNull(systemUserConnection, nameof(systemUserConnection));
			ValidateUtilities.CheckArgumentNull(designModeFactory, nameof(designModeFactory));

			_systemUserConnection = systemUserConnection;
			_designModeFactory = designModeFactory;
		}
		#endregion

		#region Constructors: Public
		/// <summary>
		/// Initializes a new instance of the <see cref="SchemaImporter"/> class.
		/// </summary>
		public SchemaImporter() : this(CoreApiContainer.Resolve<SystemUserConnection>(), CoreApiContainer.Resolve<IDesignModeFactory>())
		{
		}

		#endregion

		#region Properties : Private

		/// <summary>
		/// Created from IOFactory on first access and then reused by all later exports.
		/// </summary>
		private static IDirectory DirectoryWrapper =>
			_directoryWrapper ?? (_directoryWrapper = IOFactory.Instance.GetDirectoryWrapper());

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Optional hook for the locker; when it is null, TryLockSchema creates a new SchemaLocker
		/// for each call.
		/// </summary>
		internal SchemaLocker SchemaLocker { get; set; }

		#endregion

		#region Methods: Private

		/// <summary>
		/// Returns all cultures as dictionary Id -> Culture name.
		/// </summary>
		/// <returns>Dictionary.</returns>
		private static Dictionary<Guid, string> GetAllCultures(UserConnection userConnection)
		{
			var appCultureProvider = new AppCultureProvider(userConnection);
			IEnumerable<AppCultureInfo> appCultures = appCultureProvider.GetAllCultures();
			// Keys are culture Ids and values are culture names such as "en-US". ToDictionary
			// throws if two cultures share an Id.
			Dictionary<Guid, string> cultures = appCultures.ToDictionary(
				appCultureInfo => appCultureInfo.Id,
				appCultureInfo => appCultureInfo.CultureInfo.Name);
			return cultures;
		}

		/// <summary>
		/// Returns culture identifier by name.
		/// </summary>
		/// <param name="cultureName">Culture name.</param>
		/// <param name="userConnection">User connection.</param>
		/// <returns>Culture identifier.</returns>
		private static Guid GetCultureIdByName(string cultureName, UserConnection userConnection)
		{
			// Stays Guid.Empty when no culture has this name; every caller treats Guid.Empty as an
			// unknown culture and skips the item.
			Guid cultureId = Guid.Empty;
			Dictionary<Guid, string> cultures = GetAllCultures(userConnection);
			// The loop does not break and compares names by exact, case-sensitive string equality,
			// so "en-us" does not match "en-US". If two cultures had the same name, the last one
			// enumerated would win.
			foreach (KeyValuePair<Guid, string> culture in cultures) {
				if (culture.Value == cultureName) {
					cultureId = culture.Key;
				}
			}
			return cultureId;
		}

		/// <summary>
		/// Creates localizable value from data reader.
		/// </summary>
		/// <param name="dataReader">Data reader.</param>
		/// <param name="sysCultureId">Culture identifier value.</param>
		/// <param name="userConnection">User connection.</param>
		/// <returns>Localizable value.</returns>
		private static SysLocalizableValue CreateSysLocalizableValueFromDataReader(DataReader dataReader,
				Guid sysCultureId, UserConnection userConnection) {
			var localizableValue = new SysLocalizableValue(userConnection) {
				SysCultureId = sysCultureId
			};
			// The caller has already consumed the Culture value. The following Reads take
			// ResourceType, Key, Value and ImageData by position, in the order
			// ExportSchemaLocalizableValues writes them. A ResourceType that does not parse leaves
			// the default.
			dataReader.Read();
			if (Enum.TryParse(dataReader.GetStringValue(), out LocalizableResourceType resourceType)) {
				localizableValue.ResourceType = resourceType;
			}
			dataReader.Read();
			localizableValue.Key = dataReader.GetStringValue();
			dataReader.Read();
			localizableValue.Value = dataReader.GetStringValue();
			dataReader.Read();
			// ImageData arrives as base64. An empty string decodes to an empty array, which gives
			// an empty stream rather than null.
			var stream = new MemoryStream(Convert.FromBase64String(dataReader.GetStringValue()));
			localizableValue.ImageData = stream;
			// Steps past ImageData so that the caller's ReadOut can leave the item object.
			dataReader.Read();
			return localizableValue;
		}

		/// <summary>
		/// Exports schema localizable values.
		/// </summary>
		/// <param name="schemaId">Scheme identifier.</param>
		/// <param name="packageId">Package identifier.</param>
		/// <param name="writer">Data writer.</param>
		/// <param name="systemUserConnection">Database system user connection.</param>
		private static void ExportSchemaLocalizableValues(Guid schemaId, Guid packageId, IDataWriter writer,
				SystemUserConnection systemUserConnection) {
			// Limited to one schema and package and sorted by culture and then key, so repeated
			// exports of unchanged data produce the same text.
			var select = new Select(systemUserConnection)
				.Column("SysCultureId")
				.Column("ResourceType")
				.Column("Key")
				.Column("Value")
				.Column("ImageData")
				.From("SysLocalizableValue")
				.Where("SysSchemaId").IsEqual(Column.Parameter(schemaId))
				.And("SysPackageId").IsEqual(Column.Parameter(packageId))
				.OrderByAsc("SysCultureId")
				.OrderByAsc("Key") as Select;
			var localizableValueCollection = new EntityCollection(systemUserConnection, "SysLocalizableValue", "SystemEntitySchemaManager");
			using (DBExecutor dbExecutor = systemUserConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					localizableValueCollection.Load(reader);
				}
			}
			// Values whose SysCultureId is not among the current cultures are skipped at the
			// ContainsKey check and never reach the output.
			Dictionary<Guid, string> cultures = GetAllCultures(systemUserConnection);
			writer.WriteStartCollection("LocalizableValues");
			foreach (SysLocalizableValue localizableValue in localizableValueCollection) {
				if (cultures.ContainsKey(localizableValue.SysCultureId)) {
					writer.WriteStartObject();
					string cultureName = cultures[localizableValue.SysCultureId];
					writer.WriteValue("Culture", cultureName, String.Empty);
					writer.WriteValue("ResourceType", localizableValue.ResourceType.ToString(), String.Empty);
					writer.WriteValue("Key", localizableValue.Key, String.Empty);
					writer.WriteValue("Value", localizableValue.Value, String.Empty);
					byte[] imageData = localizableValue.GetBytesValue("ImageData");
					// Null or empty image data is written as "", which the import turns back into
					// an empty stream.
					string imageDataString = imageData.IsNullOrEmpty()
						? String.Empty
						: Convert.ToBase64String(imageData);
					writer.WriteValue("ImageData", imageDataString, String.Empty);
					writer.WriteFinishObject();
				}
			}
			writer.WriteFinishCollection();
		}

		/// <summary>
		/// Exports schema properties.
		/// </summary>
		/// <param name="schemaId">Scheme identifier.</param>
		/// <param name="writer">Data writer.</param>
		/// <param name="userConnection">User connection.</param>
		private static void ExportSchemaProperties(Guid schemaId, IDataWriter writer, SystemUserConnection userConnection)
		{
			// Sorted by name so that the Properties collection comes out in a stable order.
			var selectQuery = new Select(userConnection)
				.Column("Name")
				.Column("Value")
				.From("SysSchemaProperty")
				.Where("SysSchemaId").IsEqual(new QueryParameter(schemaId))
				.OrderByAsc("Name") as Select;

			var properties = new EntityCollection(userConnection, "SysSchemaProperty", "SystemEntitySchemaManager");
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection())
			{
				using (IDataReader reader = selectQuery.ExecuteReader(dbExecutor))
				{
					properties.Load(reader);
				}
			}

			// The collection is written even when it is empty, so the key is always present in
			// exported text.
			writer.WriteStartCollection("Properties");
			foreach (SysSchemaProperty schemaProperty in properties)
			{
				writer.WriteStartObject();
				writer.WriteValue("Name", schemaProperty.Name, String.Empty);
				writer.WriteValue("Value", schemaProperty.Value, String.Empty);
				writer.WriteFinishObject();
			}
			writer.WriteFinishCollection();
		}

		/// <summary>
		/// Parses text in the format ExportSchema produces into a descriptor. Nothing is saved
		/// here; the SysSchema is only created for the given connection.
		/// </summary>
		private static SchemaDataDescriptor GetSchemaDataDescriptor(string schemaData, UserConnection userConnection) {
			// Undoes the line breaks that ExportSchema adds before each escaped \n. For example,
			// "a" + NewLine + "\nb" becomes "a\nb" again before parsing.
			schemaData = schemaData.Replace(Environment.NewLine + @"\n", @"\n");
			var descriptor = new SchemaDataDescriptor {
				SysSchema = new SysSchema(userConnection)
			};
			SysSchema sysSchema = descriptor.SysSchema;
			// Absent Version, ParentUId and MetaData become "" or Guid.Empty rather than null. Js,
			// Less and SourceCode stay null when absent.
			descriptor.Version = string.Empty;
			descriptor.ParentUId = Guid.Empty;
			descriptor.SchemaMetaData = String.Empty;
			using (var reader = new StringReader(schemaData))
			using (var dataReader = new JsonDataReader(reader)) {
				// Walks the top-level properties one by one until CurrentName is empty. Names not
				// listed in the switch are skipped by the Read at the end of each pass.
				dataReader.Read();
				while (!string.IsNullOrEmpty(dataReader.CurrentName)) {
					string propName = dataReader.CurrentName;
					switch (propName) {
						case "Version":
							descriptor.Version = dataReader.GetStringValue();
							break;
						case "Js":
							descriptor.JsContent = dataReader.GetStringValue();
							break;
						case "Less":
							descriptor.LessContent = dataReader.GetStringValue();
							break;
						case "SourceCode":
							descriptor.CsharpContent = dataReader.GetStringValue();
							break;
						// Either property name sets the schema UId.
						case "Id":
						case "UId":
							sysSchema.UId = dataReader.GetGuidValue();
							break;
						case "ManagerName":
							sysSchema.ManagerName = dataReader.GetStringValue();
							break;
						case "Name":
							sysSchema.Name = dataReader.GetStringValue();
							break;
						case "Caption":
							sysSchema.Caption = dataReader.GetStringValue();
							break;
						case "ParentUId":
							descriptor.ParentUId = dataReader.GetGuidValue();
							break;
						case "ExtendParent":
							sysSchema.ExtendParent = dataReader.GetBoolValue();
							break;
						case "DenyExtending":
							sysSchema.DenyExtending = dataReader.GetBoolValue();
							break;
						case "Description":
							sysSchema.Description = dataReader.GetStringValue();
							break;
						case "MetaData":
							descriptor.SchemaMetaData = dataReader.GetStringValue();
							break;
						// Each Resources item is read by position: the first value is the culture
						// name and the second is the resource text. Dictionary.Add throws if the
						// same name appears twice.
						case "Resources": {
							dataReader.ReadInto();
							while (dataReader.ReadNextCollectionItem()) {
								dataReader.ReadInto();
								string resourceName = dataReader.GetStringValue();
								dataReader.Read();
								string resourceValue = dataReader.GetStringValue();
								descriptor.Resources.Add(resourceName, resourceValue);
								dataReader.Read();
								dataReader.ReadOut();
							}
							dataReader.ReadOut();
							break;
						}
						// The culture name comes first in each item. A name that does not resolve
						// to a culture Id adds nothing to LocalizableValues.
						case "LocalizableValues": {
							dataReader.ReadInto();
							while (dataReader.ReadNextCollectionItem()) {
								dataReader.ReadInto();
								// Each item reloads the whole culture list through
								// GetCultureIdByName.
								Guid cultureId = GetCultureIdByName(dataReader.GetStringValue(), userConnection);
								if (GuidUtilities.IsEmpty(cultureId) == false) {
									SysLocalizableValue localizableValue = CreateSysLocalizableValueFromDataReader(dataReader, cultureId, userConnection);
									descriptor.LocalizableValues.Add(localizableValue);
									dataReader.ReadOut();
								}
							}
							dataReader.ReadOut();
							break;
						}
						// Same positional layout as Resources: Name first, then Value, matching
						// ExportSchemaProperties. A duplicate name makes Add throw.
						case "Properties": {
							dataReader.ReadInto();
							while (dataReader.ReadNextCollectionItem()) {
								dataReader.ReadInto();
								string propertyName = dataReader.GetStringValue();
								dataReader.Read();
								string propertyValue = dataReader.GetStringValue();
								descriptor.Properties.Add(propertyName, propertyValue);
								dataReader.Read();
								dataReader.ReadOut();
							}
							dataReader.ReadOut();
							break;
						}
					}
					dataReader.Read();
				}
			}
			return descriptor;
		}

		/// <summary>
		/// Returns schema record identifier in database system.
		/// </summary>
		/// <param name="schemaUId">Scheme identifier.</param>
		/// <param name="workspaceId">Workspace identifier.</param>
		/// <param name="systemUserConnection">System connection to database.</param>
		/// <returns>Schema record identifier.</returns>
		private static Guid GetSysSchemaRecordId(Guid schemaUId, Guid workspaceId, SystemUserConnection systemUserConnection) {
			// Finds the non-extending SysSchema record with this UId in any package of the
			// workspace. Callers read Guid.Empty as "no such record".
			var select = new Select(systemUserConnection)
				.Column("SysSchema", "Id")
				.From("SysSchema")
				.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("SysSchema", "SysPackageId")
				.Where("SysSchema", "UId").IsEqual(Column.Parameter(schemaUId))
				.And("SysSchema", "ExtendParent").IsEqual(Column.Parameter(false))
				.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(workspaceId)) as Select;
			// Locks on the shared system connection while the scalar query runs, so the lookups
			// that take this lock do not run at the same time on it.
			lock (systemUserConnection) {
				return select.ExecuteScalar<Guid>();
			}
		}

		/// <summary>
		/// Imports scheme resources to localizable values items.
		/// </summary>
		/// <param name="resources">Scheme resources.</param>
		/// <param name="systemUserConnection">System connection to database.</param>
		private static void ImportSchemaResourcesToLocalizableValues(Guid schemaId, Guid packageId, Dictionary<string, string> resources,
				SystemUserConnection systemUserConnection) {
			// Each key is a culture name and each value is XML resource text for that culture. For
			// a known culture, the existing rows for that schema, package and culture are deleted
			// first, so the import replaces that culture's values instead of adding to them.
			foreach (KeyValuePair<string, string> culture in resources) {
				string cultureName = culture.Key;
				Guid cultureId = GetCultureIdByName(cultureName, systemUserConnection);
				if (GuidUtilities.IsEmpty(cultureId) == false) {
					DeleteResourceValues(schemaId, packageId, cultureId, systemUserConnection);
					using (Stream resourcesStream = culture.Value.ToStream(Encoding.UTF8)) {
						var serializer = new PackageResourceXmlSerializer(systemUserConnection);
						var localizableValues = serializer.Deserialize(resourcesStream, cultureName);
						foreach (SysLocalizableValue localizableValue in localizableValues) {
							InsertResourceValue(localizableValue, schemaId, packageId, cultureId, systemUserConnection);
							// A resource named Caption is also written as the SysSchema caption
							// for the value's culture, but only when a schema Id was given.
							if (localizableValue.Key == "Caption" && GuidUtilities.IsNotEmpty(schemaId)) {
								SaveSysSchemaCaptionLocalization(schemaId, localizableValue.Value, localizableValue.SysCultureId,
										systemUserConnection);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Deletes resource localizable values by filter conditions.
		/// </summary>
		/// <param name="schemaId">Scheme identifier.</param>
		/// <param name="packageId">Package identifier.</param>
		/// <param name="cultureId">Сulture identifier.</param>
		/// <param name="systemUserConnection">System connection to database.</param>
		private static void DeleteResourceValues(Guid schemaId, Guid packageId, Guid cultureId, SystemUserConnection userConnection) {
			// Narrower than the delete in ImportSchemaLocalizableValues, which clears every
			// culture of the schema and package.
			new Delete(userConnection)
				.From("SysLocalizableValue")
				.Where("SysLocalizableValue", "SysSchemaId").IsEqual(Column.Parameter(schemaId))
				.And("SysLocalizableValue", "SysPackageId").IsEqual(Column.Parameter(packageId))
				.And("SysLocalizableValue", "SysCultureId").IsEqual(Column.Parameter(cultureId))
				.Execute();
		}

		/// <summary>
		/// Inserts resource value to database.
		/// </summary>
		/// <param name="localizableValue">Localizable value.</param>
		/// <param name="schemaId">Scheme identifier.</param>
		/// <param name="packageId">Package identifier.</param>
		/// <param name="cultureId">Сulture identifier.</param>
		/// <param name="systemUserConnection">System connection to database.</param>
		private static void InsertResourceValue(SysLocalizableValue localizableValue, Guid schemaId,
				Guid packageId, Guid cultureId, SystemUserConnection userConnection) {
			string resourceKey = localizableValue.Key;
			LocalizableResourceType resourceType = localizableValue.ResourceType;
			var insert = new Insert(userConnection)
				.Into("SysLocalizableValue")
				.Set("Key", new QueryParameter("Key", resourceKey))
				.Set("SysSchemaId", new QueryParameter("SysSchemaId", schemaId))
				.Set("SysPackageId", new QueryParameter("SysPackageId", packageId))
				.Set("SysCultureId", new QueryParameter("SysCultureId", cultureId))
				.Set("ResourceType", new QueryParameter("ResourceType", resourceType));
			// String resources store only Value. Every other resource type stores only the
			// ImageData stream.
			if (resourceType == LocalizableResourceType.String) {
				insert.Set("Value", new QueryParameter("Value", localizableValue.Value));
			} else {
				insert.Set("ImageData", new QueryParameter("ImageData", localizableValue.ImageData));
			}
			insert.Execute();
		}

		/// <summary>
		/// Save caption for choosen sys schema(by SysSchemaId in SysLocalizableValue table).
		/// </summary>
		/// <param name="sysSchemaId">Id of choosen sys schema.</param>
		/// <param name="caption">Sys schema caption by choosen SysCulture.</param>
		/// <param name="sysCultureId">Choosen sys culture id for sys schema caption.</param>
		/// <param name="userConnection">User connection.</param>
		private static void SaveSysSchemaCaptionLocalization(Guid sysSchemaId, string caption, Guid sysCultureId,
				UserConnection userConnection) {
			// Loads only the primary column of the existing row. LocalizationCultureId is set
			// before Caption, so the culture is known when Caption is written and the row is
			// saved.
			var sysSchema = new SysSchema(userConnection);
			sysSchema.FetchPrimaryColumnFromDB(sysSchemaId);
			sysSchema.LocalizationCultureId = sysCultureId;
			sysSchema.SetColumnValue("Caption", caption);
			sysSchema.Save(true, true);
		}

		/// <summary>
		/// Imports scheme localizable values items.
		/// </summary>
		/// <param name="schemaId">Scheme identifier.</param>
		/// <param name="packageId">Package identifier.</param>
		/// <param name="localizableValues">Scheme localizable values.</param>
		/// <param name="userConnection">User connection.</param>
		private static void ImportSchemaLocalizableValues(Guid schemaId, Guid packageId, List<SysLocalizableValue> localizableValues, UserConnection userConnection)
		{
			// An empty list returns before the delete, so existing values stay untouched when the
			// JSON had no LocalizableValues.
			if (!localizableValues.Any()) {
				return;
			}
			// Clears every culture for this schema and package. ImportSchema runs this after
			// ImportSchemaResourcesToLocalizableValues, so a non-empty list also removes the rows
			// that were just inserted from Resources.
			new Delete(userConnection)
				.From("SysLocalizableValue")
				.Where("SysSchemaId").IsEqual(Column.Parameter(schemaId))
				.And("SysPackageId").IsEqual(Column.Parameter(packageId))
				.Execute();
			foreach (SysLocalizableValue localizableValue in localizableValues) {
				localizableValue.SysSchemaId = schemaId;
				localizableValue.SysPackageId = packageId;
				// The caption is copied to the schema only when this save reports success.
				var isSaved = localizableValue.Save(true, true);
				if (localizableValue.Key == "Caption" && GuidUtilities.IsNotEmpty(schemaId) && isSaved) {
					SaveSysSchemaCaptionLocalization(schemaId, localizableValue.Value, localizableValue.SysCultureId, userConnection);
				}
			}
		}

		/// <summary>
		/// Saves process schema.
		/// </summary>
		/// <param name="schemaItem">Schema manager item.</param>
		/// <param name="sysSchema">System schema object.</param>
		/// <param name="processSchemaManager">ProcessSchemaManager instance.</param>
		/// <param name="userConnection">User connection.</param>
		private static void SaveProcessSchema(ISchemaManagerItem<ProcessSchema> schemaItem,
				SysSchema sysSchema, ProcessSchemaManager processSchemaManager, UserConnection userConnection) {
			ProcessSchema schema = schemaItem.Instance;
			// With no ParentId loaded on the row, the schema gets the manager's default parent
			// UId.
			if (!sysSchema.IsColumnValueLoaded("ParentId")) {
				schema.ParentSchemaUId = processSchemaManager.GetDefSchemaUId();
			}
			// The item takes the row's Id before SaveSchema, so the save refers to the row just
			// written.
			schemaItem.Id = sysSchema.Id;
			schema.ActualizeFormatData();
			processSchemaManager.SaveSchema(schemaItem, userConnection, true);
		}

		/// <summary>
		/// Clears schemes sources by scheme identifier.
		/// </summary>
		/// <param name="schemaId">Scheme identifier.</param>
		/// <param name="systemUserConnection">System connection to database.</param>
		private static void ClearSchemaSources(Guid schemaId, SystemUserConnection systemUserConnection) {
			new Delete(systemUserConnection)
				.From("SysSchemaSource")
				.Where("SysSchemaId").IsEqual(Column.Parameter(schemaId))
				.Execute();
		}

		/// <summary>
		/// Saves schema by manager instance type.
		/// </summary>
		/// <param name="manager">Schema manager.</param>
		/// <param name="itemUId">Scheme manager item unique identifier.</param>
		/// <param name="userConnection">User connection.</param>
		private static void SaveSchema(ISchemaManager manager, Guid itemUId, UserConnection userConnection) {
			// Only these three manager types are saved here; any other manager falls through and
			// nothing is saved.
			if (manager is ClientUnitSchemaManager clientUnitManager) {
				clientUnitManager.SaveSchema(itemUId, true, userConnection, true);
			} else if (manager is SourceCodeSchemaManager sourceCodeManager) {
				sourceCodeManager.SaveSchema(itemUId, true, userConnection, true);
			} else if (manager is EntitySchemaManager entitySchemaManager) {
				entitySchemaManager.SaveSchema(itemUId, true, userConnection, true);
			}
		}

		/// <summary>
		/// Removes schema data from session data.
		/// </summary>
		/// <param name="sysSchema">System schema object.</param>
		/// <param name="manager">Schema manager.</param>
		/// <param name="userConnection">User connection.</param>
		private static void RemoveSchemaFromSessionData(SysSchema sysSchema, ISchemaManager manager,
				UserConnection userConnection) {
			// Designs the item by UId, gives it the saved row Id, and stores its Id, package UId
			// and instance in session data.
			ISchemaManagerItem schemaItem = manager.DesignItem(userConnection, sysSchema.UId);
			schemaItem.Id = sysSchema.Id;
			manager.SaveDesignedItemIdInSessionData(userConnection, schemaItem.UId, schemaItem.Id);
			manager.SaveDesignedItemPackageUIdInSessionData(userConnection, schemaItem.UId, schemaItem.PackageUId);
			manager.SaveDesignedItemInSessionData(userConnection, (MetaSchema)schemaItem.Instance, schemaItem.UId);
		}

		/// <summary>
		/// Checks the extendable scheme.
		/// </summary>
		/// <param name="extendableSchemaUId">Scheme identifier.</param>
		/// <param name="extendingSchema">Extending schema.</param>
		/// <param name="userConnection">The user connection.</param>
		/// <exception cref="ImportException">Scheme cannot be extended.</exception>
		private static void CheckExtendableSchema(Guid extendableSchemaUId, SysSchema extendingSchema,
				UserConnection userConnection) {
			// Looks up the base schema through the system connection, limited to the caller's
			// workspace and to non-extending records.
			var dbSystemUserConnection = userConnection.AppConnection.SystemUserConnection as SystemUserConnection;
			var select = new Select(dbSystemUserConnection)
				.Column("SysSchema", "SysPackageId")
				.From("SysSchema")
				.InnerJoin("SysPackage").On("SysSchema", "SysPackageId").IsEqual("SysPackage", "Id")
				.Where("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(userConnection.Workspace.Id))
				.And("SysSchema", "UId").IsEqual(Column.Parameter(extendableSchemaUId))
				.And("SysSchema", "ExtendParent").IsEqual(Column.Parameter(false)) as Select;
			Guid packageWithExtendableSchemaId;
			lock (dbSystemUserConnection) {
				packageWithExtendableSchemaId = select.ExecuteScalar<Guid>();
			}
			// Throws when no base schema exists in the workspace, naming the extending schema.
			if (GuidUtilities.IsEmpty(packageWithExtendableSchemaId)) {
				throw new ImportException(string.Format(new LocalizableString("DorraVex.Core",
						"SchemaImporter.Error.ExtendableSchemaNotFoundMessage"), extendingSchema.Name));
			}
			// Throws when the base schema lives in the same package as the schema that extends it.
			if (packageWithExtendableSchemaId == extendingSchema.SysPackageId) {
				throw new ImportException(string.Format(new LocalizableString("DorraVex.Core",
						"SchemaImporter.Error.PackageContainsBaseExtendableSchemaMessage"), extendingSchema.Name,
						extendingSchema.SysPackageName));
			}
		}

		/// <summary>
		/// Convenience overload that keeps generated content in the output.
		/// </summary>
		private static void InnerWriteContentFromReader(SystemUserConnection systemUserConnection, SysSchema sysSchema,
			IDataWriter writer, params SchemaContentType[] types)
		{
			InnerWriteContentFromReader(systemUserConnection, sysSchema, writer, false, types);
		}

		private static void InnerWriteContentFromReader(SystemUserConnection systemUserConnection, SysSchema sysSchema,
			IDataWriter writer, bool skipAutogeneratedCode, params SchemaContentType[] types)
		{
			// Builds a new factory for each call, using the shared directory wrapper, and writes
			// one JSON value for each requested content type.
			var designModeFactory = new DesignModeFactory(systemUserConnection.AppConnection, DirectoryWrapper);
			var schemaContentReader = designModeFactory.GetSchemaContentReader();
			var itemDescriptor = ItemDescriptor.GetFromSysSchema(sysSchema, systemUserConnection);
			// Only the export path for CanSaveCsSchemaContent managers sets this to true.
			itemDescriptor.SkipGeneratedContent = skipAutogeneratedCode;
			foreach (SchemaContentType type in types)
			{
				WriteContentFromReader(itemDescriptor, schemaContentReader, writer, type);
			}
		}

		/// <summary>
		/// Returns extending schema record identifier in database system.
		/// </summary>
		/// <param name="parentUId">Schema identifier of the parent of the extended package.</param>
		/// <param name="sysPackageId">Customization package identifier.</param>
		/// <param name="systemUserConnection">System connection to database.</param>
		/// <returns>Extending schema record identifier.</returns>
		private static Guid GetExtendingSysSchemaRecordId(Guid parentUId, Guid sysPackageId, SystemUserConnection systemUserConnection) {
			// Joins SysSchema to itself to find the extending record, within the given package,
			// whose parent has parentUId.
			var select = new Select(systemUserConnection)
				.Column("SysSchema", "Id")
				.From("SysSchema").As("SysSchema")
				.InnerJoin("SysSchema").As("Parent").On("SysSchema", "ParentId").IsEqual("Parent", "Id")
				.Where("Parent", "UId").IsEqual(Column.Parameter(parentUId))
				.And("SysSchema", "ExtendParent").IsEqual(Column.Parameter(true))
				.And("SysSchema", "SysPackageId").IsEqual(Column.Parameter(sysPackageId)) as Select;
			lock (systemUserConnection) {
				return select.ExecuteScalar<Guid>();
			}
		}

		/// <summary>
		/// Writes content according to type.
		/// </summary>
		/// <param name="itemDescriptor">Item descriptor.</param>
		/// <param name="reader">Schema content reader.</param>
		/// <param name="writer">Data writer.</param>
		/// <param name="contentType">Content type.</param>
		private static void WriteContentFromReader(ItemDescriptor itemDescriptor, ISchemaContentReader reader, IDataWriter writer,
				SchemaContentType contentType) {
			// Content types not handled in the switch leave the stream null, which writes an empty
			// string.
			Stream schemaStream = null;
			switch (contentType) {
				case SchemaContentType.Less:
					schemaStream = reader.ReadLess(itemDescriptor);
					break;
				case SchemaContentType.Js:
					schemaStream = reader.ReadJs(itemDescriptor);
					break;
				case SchemaContentType.SourceCode:
					schemaStream = reader.ReadCs(itemDescriptor);
					break;
			}
			string content = (schemaStream != null) ? schemaStream.GetContent() : string.Empty;
			// The JSON name is the enum name (Less, Js or SourceCode), which are the names
			// GetSchemaDataDescriptor matches on.
			writer.WriteValue(contentType.ToString(), content, string.Empty);
		}

		/// <summary>
		/// True only for EntitySchemaManager and ProcessUserTaskSchemaManager, each only when its
		/// own feature flag is on.
		/// </summary>
		private static bool CanSaveCsSchemaContent(string managerName) {
			if (managerName == "EntitySchemaManager" && GlobalAppSettings.FeatureUseNewEmbeddedProcessDesigner) {
				return true;
			}
			return managerName == "ProcessUserTaskSchemaManager" && GlobalAppSettings.FeatureUseNewProcessUserTaskSchemaDesigner;
		}

		/// <summary>
		/// Returns SysPackage by packageUId.
		/// </summary>
		/// <exception cref="ImportException"/>
		private static SysPackage GetSysPackage(Guid packageUId, UserConnection userConnection) {
			// The package is looked up by UId within the caller's workspace; a missing package
			// throws ImportException with both values in the message.
			var sysPackage = new SysPackage(userConnection.AppConnection.SystemUserConnection);
			var parameters = new Dictionary<string, object> {
				{
					"UId", packageUId
				},
				{
					"SysWorkspace", userConnection.Workspace.Id
				}
			};
			if (!sysPackage.FetchFromDB(parameters, true)) {
				throw new ImportException(string.Format(new LocalizableString("DorraVex.Core",
						"SchemaImporter.Error.PackageNotFoundException"), packageUId.ToString(), userConnection.Workspace.Name));
			}
			return sysPackage;
		}
		#endregion

		#region Methods : Internal

		/// <summary>
		/// The manager name decides the content saved: Js and Less for client units, C# for source
		/// code, and C# for the flag-gated managers.
		/// </summary>
		private void SaveSchemaContent(SchemaDataDescriptor schemaDescriptor, SysSchema sysSchema,
				UserConnection userConnection) {
			ISchemaContentSaver schemaContentSaver = _designModeFactory.GetSchemaContentSaver();
			ItemDescriptor itemDescriptor = ItemDescriptor.GetFromSysSchema(sysSchema, userConnection);
			if (sysSchema.ManagerName == "ClientUnitSchemaManager") {
				using (var jsStream = schemaDescriptor.JsContent.ToStream()) {
					schemaContentSaver.SaveJs(itemDescriptor, jsStream);
				}
				using (var lessStream = schemaDescriptor.LessContent.ToStream()) {
					schemaContentSaver.SaveLess(itemDescriptor, lessStream);
				}
			}
			if (sysSchema.ManagerName == "SourceCodeSchemaManager") {
				using (var cSharpStream = schemaDescriptor.CsharpContent.ToStream()) {
					schemaContentSaver.SaveCs(itemDescriptor, cSharpStream);
				}
			}
			// For the flag-gated managers, null, empty or whitespace-only C# is not saved.
			if (CanSaveCsSchemaContent(sysSchema.ManagerName)) {
				var csharpContent = schemaDescriptor.CsharpContent;
				if (csharpContent.IsNotNullOrWhiteSpace()) {
					using (var cSharpStream = csharpContent.ToStream()) {
						schemaContentSaver.SaveCs(itemDescriptor, cSharpStream);
					}
				}
			}
		}

		/// <summary>
		/// Throws ImportException with the locker's message when the element cannot be locked.
		/// </summary>
		private void TryLockSchema(string packageName, SysSchema schema, UserConnection userConnection) {
			SchemaLocker schemaLocker = SchemaLocker ?? new SchemaLocker(userConnection);
			var packageElementInfo = new PackageElementInfo {
				ElementName = schema.Name,
				PackageName = packageName
			};
			if (!schemaLocker.TryLockElement(packageElementInfo, out string message)) {
				throw new ImportException(message);
			}
		}

		/// <summary>
		/// Returns the localized success message. Any failure along the way is thrown as an
		/// exception instead of being returned.
		/// </summary>
		private string ImportSchema(SysSchema sysSchema, string packageName, SchemaDataDescriptor schemaDescriptor, UserConnection userConnection) {
			Guid parentUId = schemaDescriptor.ParentUId;
			ISchemaManager manager = userConnection.GetSchemaManager(sysSchema.ManagerName);
			// A foreign package is rejected before anything is written.
			if (WorkspaceUtilities.GetIsPackageForeignById(userConnection, sysSchema.SysPackageId)) {
				throw new ImportException(string.Format(new LocalizableString("DorraVex.Core",
						"SchemaManager.Exception.IsForeign"), sysSchema.SysPackageName));
			}
			// For ProcessSchemaManager, a parent that cannot be found clears parentUId, so
			// AddSchema gets no parent. Other managers resolve the parent Id straight from its
			// UId.
			var isSchemaManager = sysSchema.ManagerName == "ProcessSchemaManager";
			if (GuidUtilities.IsNotEmpty(parentUId)) {
				if (isSchemaManager) {
					IManagerItem parentSchema = manager.FindItemByUId(parentUId);
					if (parentSchema != null) {
						sysSchema.ParentId = parentSchema.Id;
					} else {
						parentUId = Guid.Empty;
					}
				} else {
					sysSchema.ParentId = manager.GetItemIdByUId(parentUId);
				}
			}
			// Locking applies only when the row already carries an Id, which is the case on the
			// ImportExistingSchema path.
			if (sysSchema.GetIsColumnValueLoaded("Id") && GuidUtilities.IsNotEmpty(sysSchema.Id)) {
				TryLockSchema(packageName, sysSchema, userConnection);
			}
			// The row must save before any dependent data; a failed save stops the import with an
			// exception.
			if (!sysSchema.Save(true, true)) {
				throw new ImportException(new LocalizableString("DorraVex.Core",
						"SchemaImporter.Result.SchemaNotImportedMessage"));
			}
			// Only non-extending schemas that the manager does not yet know are added to it; the
			// new item takes the saved row Id.
			if ((!sysSchema.GetIsColumnValueLoaded("ExtendParent") || !sysSchema.ExtendParent)
				&& manager.FindItemByUId(sysSchema.UId) == null) {
				manager.AddSchema(sysSchema.UId, sysSchema.Name, sysSchema.Caption, sysSchema.Description, parentUId).Id
					= sysSchema.Id;
			}
			// Localized values of an extending schema are keyed to its parent's Id, the same
			// choice ExportSchema makes.
			Guid schemaId = sysSchema.ExtendParent ? sysSchema.ParentId : sysSchema.Id;
			var systemUserConnection = userConnection.AppConnection.SystemUserConnection as SystemUserConnection;
			ImportSchemaResourcesToLocalizableValues(schemaId, sysSchema.SysPackageId, schemaDescriptor.Resources,
					systemUserConnection);
			ImportSchemaLocalizableValues(schemaId, sysSchema.SysPackageId, schemaDescriptor.LocalizableValues,
					userConnection);
			ImportSchemaProperties(sysSchema.Id, schemaDescriptor.Properties, systemUserConnection);
			SetSchemaPropertiesInMetaData(sysSchema, manager, userConnection);
			SaveSchemaContent(schemaDescriptor, sysSchema, userConnection);
			string errorMessage;
			// Sources are built from the saved state first, then the old rows are deleted, then
			// the new ones are written.
			EntityCollection schemaSources = manager.GetSchemaSources(sysSchema.UId, sysSchema.Id, userConnection,
					out errorMessage);
			ClearSchemaSources(sysSchema.Id, systemUserConnection);
			manager.SaveSchemaSources(schemaSources);
			// The manager's items are refreshed before the item is designed and saved, so those
			// steps work from the updated items.
			manager.RefreshItems();
			RemoveSchemaFromSessionData(sysSchema, manager, userConnection);
			SaveSchema(manager, sysSchema.UId, userConnection);
			return string.Format(new LocalizableString("DorraVex.Core",
					"SchemaImporter.Result.SchemaSuccessfullyImportedInPackageMessage"), sysSchema.Name, packageName);
		}

		private string ImportNewSchema(SysSchema sysSchema, string packageName, SchemaDataDescriptor schemaDescriptor, UserConnection userConnection) {
			return ImportSchema(sysSchema, packageName, schemaDescriptor, userConnection);
		}

		/// <summary>
		/// Copies every loaded column of the parsed schema onto the fetched row, then restores its
		/// Id and package. The existing row is updated in place and keeps its package, whose name
		/// appears in the result message.
		/// </summary>
		private string ImportExistingSchema(SysSchema sysSchema, Guid existingSysSchemaRecordId, SchemaDataDescriptor schemaDescriptor, UserConnection userConnection) {
			var existingSysSchema = new SysSchema(userConnection.AppConnection.SystemUserConnection);
			existingSysSchema.FetchFromDB(existingSysSchemaRecordId, true);
			Guid existingSysSchemaPackageId = existingSysSchema.SysPackageId;
			string existingSysSchemaPackageName = existingSysSchema.SysPackageName;
			foreach (EntityColumnValue entityColumnValue in sysSchema.ColumnValues) {
				if (entityColumnValue.IsLoaded) {
					existingSysSchema.SetColumnValue(entityColumnValue.Name, entityColumnValue.Value);
				}
			}
			existingSysSchema.Id = existingSysSchemaRecordId;
			existingSysSchema.SysPackageId = existingSysSchemaPackageId;
			existingSysSchema.SetBytesValue("MetaData", sysSchema.GetBytesValue("MetaData"));
			return ImportSchema(existingSysSchema, existingSysSchemaPackageName, schemaDescriptor, userConnection);
		}

		/// <summary>
		/// A UId with no non-extending record in the workspace is imported as new; otherwise the
		/// existing record is updated.
		/// </summary>
		private string ImportNotExtendingSchema(SysSchema sysSchema, string packageName, SchemaDataDescriptor schemaDescriptor, UserConnection userConnection) {
			Guid workspaceId = userConnection.Workspace.Id;
			Guid existingSysSchemaRecordId = GetSysSchemaRecordId(sysSchema.UId, workspaceId,
					userConnection.AppConnection.SystemUserConnection as SystemUserConnection);
			if (GuidUtilities.IsEmpty(existingSysSchemaRecordId)) {
				return ImportNewSchema(sysSchema, packageName, schemaDescriptor, userConnection);
			}
			return ImportExistingSchema(sysSchema, existingSysSchemaRecordId, schemaDescriptor, userConnection);
		}

		/// <summary>
		/// Validates the base schema first, which may throw, and then matches an existing extending
		/// record in the same package.
		/// </summary>
		private string ImportExtendingSchema(SysSchema sysSchema, string packageName, SchemaDataDescriptor schemaDescriptor, UserConnection userConnection) {
			Guid parentUId = schemaDescriptor.ParentUId;
			CheckExtendableSchema(parentUId, sysSchema, userConnection);
			Guid existingSysSchemaRecordId = GetExtendingSysSchemaRecordId(parentUId, sysSchema.SysPackageId,
					userConnection.AppConnection.SystemUserConnection as SystemUserConnection);
			if (GuidUtilities.IsEmpty(existingSysSchemaRecordId)) {
				return ImportNewSchema(sysSchema, packageName, schemaDescriptor, userConnection);
			}
			return ImportExistingSchema(sysSchema, existingSysSchemaRecordId, schemaDescriptor, userConnection);
		}

		internal static Version GetSchemaDataVersion(string schemaData, UserConnection userConnection) {
			var versionStr = GetSchemaDataDescriptor(schemaData, userConnection).Version;
			return string.IsNullOrEmpty(versionStr) || !Version.TryParse(versionStr, out var version)
				? null : version;
		}

		/// <summary>
		/// Package, UTF-8 metadata bytes, IsLocked and IsChanged are set on the parsed schema. An
		/// explicit parent Id or UId overrides any value from the JSON.
		/// </summary>
		internal virtual string ImportSchemaToWorkspaceByPackageId(string schemaData, Guid packageId, string packageName,
			UserConnection userConnection, Guid? parentSchemaId = null, Guid? parentSchemaUId = null) {
			SchemaDataDescriptor schemaDescriptor = GetSchemaDataDescriptor(schemaData, userConnection);
			SysSchema sysSchema = schemaDescriptor.SysSchema;
			sysSchema.SysPackageId = packageId;
			sysSchema.SysPackageName = packageName;
			sysSchema.SetBytesValue("MetaData", Encoding.UTF8.GetBytes(schemaDescriptor.SchemaMetaData));
			sysSchema.IsLocked = true;
			sysSchema.IsChanged = true;
			if (parentSchemaId.HasValue) {
				sysSchema.ParentId = parentSchemaId.Value;
			}
			if (parentSchemaUId.HasValue) {
				schemaDescriptor.ParentUId = parentSchemaUId.Value;
			}
			return ImportSchemaToWorkspaceByPackageId(schemaDescriptor, sysSchema, packageName, userConnection);
		}

		internal virtual string ImportSchemaToWorkspaceByPackageId(SchemaDataDescriptor schemaDescriptor,
				SysSchema sysSchema, string packageName,
				UserConnection userConnection) {
			string result;
			// ExtendParent counts only when it was loaded, that is, when the JSON contained it.
			if (sysSchema.GetIsColumnValueLoaded("ExtendParent") && sysSchema.ExtendParent) {
				result = ImportExtendingSchema(sysSchema, packageName, schemaDescriptor, userConnection);
			} else {
				result = ImportNotExtendingSchema(sysSchema, packageName, schemaDescriptor, userConnection);
			}
			return result;
		}

		/// <summary>
		/// Sets the package UId on both the schema and its item. Process schemas go through
		/// SaveProcessSchema; all other managers save their metadata directly.
		/// </summary>
		internal virtual void SetSchemaPropertiesInMetaData(SysSchema sysSchema, ISchemaManager schemaManager, UserConnection userConnection) {
			ISchemaManagerItem schemaItem = schemaManager.GetItemFromMetaData(sysSchema.UId, userConnection);
			var schema = (Schema)schemaItem.Instance;
			Guid packageUId = WorkspaceUtilities.GetPackageUIdById(sysSchema.SysPackageId, userConnection);
			schema.PackageUId = schemaItem.PackageUId = packageUId;
			if (schemaManager is ProcessSchemaManager processSchemaManager) {
				SaveProcessSchema((ISchemaManagerItem<ProcessSchema>)schemaItem, sysSchema, processSchemaManager, userConnection);
			} else {
				schemaManager.SaveSchemaMetaData(schemaItem, sysSchema.Id, userConnection);
			}
		}

		/// <summary>
		/// For each name, updates the existing property of this schema or creates it. Properties of
		/// the schema that are absent from the dictionary are left as they are.
		/// </summary>
		internal virtual void ImportSchemaProperties(Guid schemaId, Dictionary<string, string> properties, SystemUserConnection systemUserConnection) {
			foreach (string name in properties.Keys) {
				var conditionValues = new Dictionary<string, object>() {
					{ "SysSchema", schemaId }, { "Name", name }
				};
				var schemaProperty = new SysSchemaProperty(systemUserConnection);
				if (!schemaProperty.FetchFromDB(conditionValues, true)) {
					schemaProperty.SysSchemaId = schemaId;
					schemaProperty.Name = name;
				}
				schemaProperty.Value = properties[name];
				schemaProperty.Save(true, true);
			}
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// Exports schema.
		/// </summary>
		/// <param name="schemaId">Scheme identifier.</param>
		/// <param name="systemUserConnection">System connection to database.</param>
		public static string ExportSchema(Guid schemaId, SystemUserConnection systemUserConnection)
		{
			// Throws ItemNotFoundException when no record has this Id.
			var sysSchema = new SysSchema(systemUserConnection);
			if (!sysSchema.FetchFromDB(schemaId, true)) {
				throw new ItemNotFoundException(new LocalizableString("DorraVex.Core",
						"ManagerItemCollection.Exception.ItemNotFoundBy.UId"),
					new[] {
						schemaId.ToString()
					});
			}
			var schemaManager = systemUserConnection.GetSchemaManager(sysSchema.ManagerName);
			// For process schema managers, exporting also marks the schema as delivered.
			if (schemaManager is IBaseProcessSchemaManager manager) {
				manager.SetIsDeliveredPropertyValue(sysSchema.UId, true);
			}
			var settings = new JsonDataWriterSettings {
				WriteDefValues = true,
				Encoding = Encoding.UTF8
			};
			using (var stream = new MemoryStream()) {
				using (var writer = new JsonDataWriter(settings, stream)) {
					// The version written is the executing assembly's version, which
					// GetSchemaDataVersion later reads back.
					string assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
					writer.WriteValue("Version", assemblyVersion, string.Empty);
					writer.WriteValue("UId", sysSchema.UId, Guid.Empty);
					writer.WriteValue("ManagerName", sysSchema.ManagerName, string.Empty);
					writer.WriteValue("Name", sysSchema.Name, string.Empty);
					writer.WriteValue("Caption", sysSchema.Caption, string.Empty);
					var parentSchema = new SysSchema(systemUserConnection);
					// ParentUId is written only when the parent row can be fetched; otherwise the
					// key is absent and import uses Guid.Empty.
					if (parentSchema.FetchFromDB("Id", sysSchema.ParentId,
						new Collection<string> {"UId"}, true)) {
						writer.WriteValue("ParentUId", parentSchema.UId, Guid.Empty);
					}
					writer.WriteValue("ExtendParent", sysSchema.ExtendParent, false);
					writer.WriteValue("DenyExtending", sysSchema.DenyExtending, false);
					writer.WriteValue("Description", sysSchema.Description, string.Empty);
					if (sysSchema.ManagerName == "ClientUnitSchemaManager") {
						SchemaContentType[] types = { SchemaContentType.Less, SchemaContentType.Js };
						InnerWriteContentFromReader(systemUserConnection, sysSchema, writer, types);
					} else if (sysSchema.ManagerName == "SourceCodeSchemaManager") {
						SchemaContentType[] types = { SchemaContentType.SourceCode };
						InnerWriteContentFromReader(systemUserConnection, sysSchema, writer, types);
					} else if (CanSaveCsSchemaContent(sysSchema.ManagerName)) {
						SchemaContentType[] types = { SchemaContentType.SourceCode };
						InnerWriteContentFromReader(systemUserConnection, sysSchema, writer, skipAutogeneratedCode: true, types);
					}
					// The metadata bytes are written as text. The import encodes this text back to
					// bytes as UTF-8.
					using (var metaDataStream = new MemoryStream(sysSchema.GetBytesValue("MetaData"))) {
						metaDataStream.Position = 0;
						using (var sr = new StreamReader(metaDataStream)) {
							var metaData = sr.ReadToEnd();
							writer.WriteValue("MetaData", metaData, string.Empty);
						}
						metaDataStream.Flush();
						//NOTE: According to the documentation - metaDataStream dispose more
						// than once won't cause an exception.
					}
					// An extending schema's localizable values are stored under its parent's Id,
					// so export reads them from there.
					var localizableSchemaId = sysSchema.ExtendParent
						? sysSchema.ParentId
						: sysSchema.Id;
					var packageId = sysSchema.SysPackageId;
					ExportSchemaLocalizableValues(localizableSchemaId, packageId, writer, systemUserConnection);
					// Properties always use the record's own Id, even for extending schemas.
					ExportSchemaProperties(schemaId, writer, systemUserConnection);
				}
				// Indents the JSON and puts a line break before each escaped \n to make the text
				// easier to read; GetSchemaDataDescriptor removes those breaks again.
				return Json.FormatJsonString(stream.ToString(Encoding.UTF8), Formatting.Indented)
					.Replace(@"\n", Environment.NewLine + @"\n");
			}
		}

		/// <summary>
		/// Imports schema into workspace.
		/// </summary>
		/// <param name="schemaData">Scheme data.</param>
		/// <param name="packageUId">Package unique identifier.</param>
		/// <param name="userConnection">User connection.</param>
		public static string ImportSchemaToWorkspace(string schemaData, Guid packageUId, UserConnection userConnection) {
			// The static entry point resolves its dependencies through the container, and it
			// imports under the caller's connection and workspace.
			var importer = new SchemaImporter();
			SysPackage sysPackage = GetSysPackage(packageUId, userConnection);
			return importer.ImportSchemaToWorkspaceByPackageId(schemaData, sysPackage.Id, sysPackage.Name, userConnection);
		}

		/// <summary>
		/// The interface path uses the stored system connection for both the package lookup and the
		/// import.
		/// </summary>
		string ISchemaImporter.ImportSchema(string schemaData, Guid packageUId) {
			SysPackage sysPackage = GetSysPackage(packageUId, _systemUserConnection);
			return ImportSchemaToWorkspaceByPackageId(schemaData, sysPackage.Id, sysPackage.Name, _systemUserConnection);
		}

		string ISchemaImporter.ExportSchema(Guid schemaId) {
			return ExportSchema(schemaId, _systemUserConnection);
		}

		/// <summary>
		/// Carries one parsed schema through the import steps. Its collections are created on first
		/// access, so they are never null.
		/// </summary>
		internal class SchemaDataDescriptor {

			private Dictionary<string, string> _resources;
			private List<SysLocalizableValue> _localizableValues;
			private Dictionary<string, string> _properties;

			public SysSchema SysSchema { get; set; }

			public string Version { get; set; }

			public Guid ParentUId { get; set; }

			public string SchemaMetaData { get; set; }

			public string JsContent { get; set; }

			public string LessContent { get; set; }

			public string CsharpContent { get; set; }

			/// <summary>
			/// Culture name mapped to that culture's XML resource text.
			/// </summary>
			public Dictionary<string, string> Resources {
				get { return _resources ?? (_resources = new Dictionary<string, string>()); }
			}

			public List<SysLocalizableValue> LocalizableValues {
				get { return _localizableValues ?? (_localizableValues = new List<SysLocalizableValue>()); }
			}

			public Dictionary<string, string> Properties {
				get { return _properties ?? (_properties = new Dictionary<string, string>()); }
			}
		}

		#endregion
	}
}
