/*
 * Turns client unit schemas and entity schemas into JavaScript module source, and builds the
 * descriptors and hashed paths that clients use to load them. For a client unit schema,
 * DecorateSource collects the chain of schemas that extend one another. It then emits resource
 * modules, or merges localizable strings when static file content is in use, followed by structure
 * definitions and rewritten bodies whose names carry a package suffix; unit-test modules are
 * wrapped in a test harness. For an entity schema it emits an Ext.define singleton carrying column
 * metadata. Paths come from manager item hashes combined with the culture name, and a static cache
 * of reference entity schemas is shared across instances.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using DorraVex.Common;
using DorraVex.Common.Culture;
using DorraVex.Common.Json;
using DorraVex.Core.DI;
using DorraVex.Core.Entities;
using DorraVex.Core.Hash;
using DorraVex.Core.SchemaResource;

namespace DorraVex.Core {

	public class CoreClientUnitSchemaDecorator : IClientUnitSchemaDecorator {

		/// <summary>
		/// Static logger read only in AddBodies: when its debug level is on, detailed naming
		/// diagnostics for the hierarchy are collected and written to it.
		/// </summary>
		private static readonly global::Common.Logging.ILog _logBundle = global::Common.Logging.LogManager.GetLogger("CreateBundle");

		#region Fields: Private

		/// <summary>
		/// Prefix of every path built by GetSchemaPath; entity schemas add an "entityschema/"
		/// segment before the hash.
		/// </summary>
		private const string BasePath = "configuration/";
		/// <summary>
		/// Used for class resources text: tab, name, colon and a double-quoted value; for a string
		/// named Save with value OK it yields a tab followed by Save: "OK".
		/// </summary>
		private const string ResourceLocalizableStringTemplate = "\t{0}: \"{1}\"";
		/// <summary>
		/// The image name is quoted, but the descriptor from the image decorator is inserted raw,
		/// so it must already be a valid JavaScript value.
		/// </summary>
		private const string ResourceImageTemplate = "\t\"{0}\": {1}";
		/// <summary>
		/// Upper bound for the size reported for indexed columns; an indexed column with a larger
		/// database size is reported as exactly this value.
		/// </summary>
		private const int MaxIndexedColumnSize = 450;

		internal const string TestModuleWrapperName = "TestModuleWrapper";
		/// <summary>
		/// Quoted structure module name; for a schema named Account it gives 'AccountStructure'.
		/// Bodies are searched for this exact quoted text, so the quotes are part of the match.
		/// </summary>
		public const string StructureNameTemplate = "'{0}Structure'";
		/// <summary>
		/// Text searched for in each generated structure; AddStructures replaces it so that each
		/// structure extends the one emitted before it.
		/// </summary>
		public const string StructureExtendParameter = "extend:'DorraVex.model.BaseViewModel'";
		/// <summary>
		/// Quoted resource module name, such as 'AccountResources'; both
		/// GenerateSchemaResourcesBlock and the body rewriting depend on this exact form.
		/// </summary>
		public const string ResourceNameTemplate = "'{0}Resources'";
		/// <summary>
		/// Placeholder in extend-mode bodies that AddExtendBodies replaces with the hierarchical
		/// name of the preceding schema, or with an empty string for the first one.
		/// </summary>
		public const string ParentClassTemplate = "{#PARENT_CLASS#}";
		private static readonly string _newLine = Environment.NewLine;
		/// <summary>
		/// UTF-8 encoder handed to stream.Write when the entity schema hash is built from metadata
		/// hash and culture name.
		/// </summary>
		private readonly Func<string, byte[]> _getBytes = Encoding.UTF8.GetBytes;
		private readonly AppConnection _appConnection;
		private readonly DorraVex.Core.SchemaResource.ISchemaResourceInvalidator _schemaResourceInvalidator;
		private readonly IUserConnectionAccessor _userConnectionAccessor;
		private readonly ICultureProvider _cultureProvider;
		/// <summary>
		/// Set only by the public constructors; the internal constructor leaves it null, so
		/// CultureName then asks the culture provider each time.
		/// </summary>
		private readonly string _cultureName;
		/// <summary>
		/// Cached CultureInfo; the Culture property replaces it whenever its name no longer matches
		/// CultureName.
		/// </summary>
		private CultureInfo _culture;
		private IImageDecorator _imageDecorator;
		/// <summary>
		/// Static and shared by every instance; keyed by reference schema UId and filled only for
		/// columns deserialized from metadata. ClearEntitySchemaCache is the only way to empty it,
		/// so stale entries survive until it is called.
		/// </summary>
		private static readonly ConcurrentDictionary<Guid, EntitySchema> _entitySchemaCache =
			new ConcurrentDictionary<Guid, EntitySchema>();

		#endregion

		/// <summary>
		/// Every dependency is null-checked before assignment; no culture name is stored, so
		/// culture follows the provider.
		/// </summary>
		internal CoreClientUnitSchemaDecorator(AppConnection appConnection,
			DorraVex.Core.SchemaResource.ISchemaResourceInvalidator schemaResourceInvalidator, IUserConnectionAccessor userConnectionAccessor,
			ICultureProvider cultureProvider) {
			ValidateUtilities.CheckArgumentNull(appConnection, "appConnection");
			ValidateUtilities.CheckArgumentNull(schemaResourceInvalidator, "schemaResourceInvalidator");
			ValidateUtilities.CheckArgumentNull(userConnectionAccessor, "userConnectionAccessor");
			ValidateUtilities.CheckArgumentNull(cultureProvider, "cultureProvider");

			_appConnection = appConnection;
			_schemaResourceInvalidator = schemaResourceInvalidator;
			_userConnectionAccessor = userConnectionAccessor;
			_cultureProvider = cultureProvider;
		}

		/// <summary>
		/// Takes the culture name from GeneralResourceStorage once, at construction, so later
		/// culture changes do not affect this instance.
		/// </summary>
		public CoreClientUnitSchemaDecorator(AppConnection appConnection) :
			this(appConnection, GeneralResourceStorage.CurrentCulture.Name) { }

		/// <summary>
		/// Resolves dependencies from CoreApiContainer; a null or empty culture name is rejected,
		/// which keeps the fixed-culture path of CultureName in use.
		/// </summary>
		public CoreClientUnitSchemaDecorator(AppConnection appConnection, string cultureName) :
			this(appConnection, CoreApiContainer.Resolve<ISchemaResourceInvalidator>(),
				CoreApiContainer.Resolve<IUserConnectionAccessor>(), CoreApiContainer.Resolve<ICultureProvider>()) {
			ValidateUtilities.CheckArgumentNullOrEmpty(cultureName, "cultureName");
			_cultureName = cultureName;
		}

		#region Properties: Private

		/// <summary>
		/// A fixed name wins; otherwise the provider's current culture is read on every access, so
		/// one instance can serve different cultures over time.
		/// </summary>
		private string CultureName {
			get {
				if (!string.IsNullOrEmpty(_cultureName)) {
					return _cultureName;
				} 
				return _cultureProvider.GetCurrentCulture().Name;
			}
		}

		/// <summary>
		/// Compares names case-insensitively and rebuilds the CultureInfo only on a mismatch, so
		/// repeated reads for the same culture reuse one object.
		/// </summary>
		private CultureInfo Culture {
			get {
				if (_culture == null || !string.Equals(_culture.Name, CultureName, StringComparison.OrdinalIgnoreCase)) {
					_culture = CultureInfo.GetCultureInfo(CultureName);
				}
				return _culture;
			}
		}

		/// <summary>
		/// Created on first use and then reused for all image descriptors of this instance.
		/// </summary>
		private IImageDecorator ImageDecorator => _imageDecorator ?? (_imageDecorator = new ImageDecorator());

		#endregion

		#region Properties: Private Static

		/// <summary>
		/// Static file content is used when the global flag is on, unless asynchronous generation
		/// is also on and this schema's static content is not generated yet; with both flags on and
		/// content still pending, the result is false.
		/// </summary>
		private static bool IsUseStaticFileContent(Schema schema) {
			return GlobalAppSettings.UseStaticFileContent && !(GlobalAppSettings.UseAsyncStaticContentGeneration &&
				schema.IsStaticContentNotGenerated);
		}

		/// <summary>
		/// Same rule as the schema overload, read from the manager item so the schema need not be
		/// loaded.
		/// </summary>
		private static bool IsUseStaticFileContent(ISchemaManagerItem item) {
			return GlobalAppSettings.UseStaticFileContent && !(GlobalAppSettings.UseAsyncStaticContentGeneration &&
				item.IsStaticContentNotGenerated);
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Maps a direction to the client string; any value other than the two handled ones throws.
		/// </summary>
		private static string MessageDirectionToString(MessageDirection direction) {
			switch (direction) {
				case MessageDirection.Subscribe:
					return "subscribe";
				case MessageDirection.Publish:
					return "publish";
				default:
					throw new ArgumentOutOfRangeException("direction");
			}
		}

		/// <summary>
		/// Point-to-point becomes "ptp"; any unhandled mode throws ArgumentOutOfRangeException.
		/// </summary>
		private static string MessageModeToString(MessageMode mode) {
			switch (mode) {
				case MessageMode.Broadcast:
					return "broadcast";
				case MessageMode.PointToPoint:
					return "ptp";
				default:
					throw new ArgumentOutOfRangeException("mode");
			}
		}

		/// <summary>
		/// True for anything that is not a client unit schema, for schema types other than Module,
		/// and for modules without messages.
		/// </summary>
		private static bool HasNoMessages(Schema schema) {
			var clientUnitSchema = schema as ClientUnitSchema;
			return clientUnitSchema == null || clientUnitSchema.SchemaType != ClientUnitSchemaType.Module ||
					clientUnitSchema.Messages.Count == 0;
		}

		/// <summary>
		/// Only modules with CSS get an entry; for schema Foo with a double-quote identifier quote
		/// the result is "css": ["Foo"], otherwise an empty string that GetSchemaDescriptor drops.
		/// </summary>
		private static string GetModuleCss(Schema schema, string identifiersQuote) {
			string result;
			var clientUnitSchema = schema as ClientUnitSchema;
			if (clientUnitSchema != null && clientUnitSchema.SchemaType == ClientUnitSchemaType.Module &&
				clientUnitSchema.Css.IsNotNullOrEmpty()) {
				result = $"{identifiersQuote}css{identifiersQuote}: [\"{schema.Name}\"]";
			} else {
				result = string.Empty;
			}
			return result;
		}

		/// <summary>
		/// Same output as the schema overload, decided from the item descriptor's HasCss flag
		/// instead of the CSS text.
		/// </summary>
		private static string GetModuleCss(ISchemaManagerItem item, string identifiersQuote) {
			string result;
			var descriptor = item.Descriptor as ClientUnitSchemaManagerItemDescriptor;
			if (descriptor != null && descriptor.SchemaType == ClientUnitSchemaType.Module && descriptor.HasCss) {
				result = $"{identifiersQuote}css{identifiersQuote}: [\"{item.Name}\"]";
			} else {
				result = string.Empty;
			}
			return result;
		}

		/// <summary>
		/// Returns the referenced record's primary display value, JavaScript-encoded, or an empty
		/// string when the column is not a lookup, has no reference schema, the record is missing
		/// or the value is null. The query loads only the primary display column.
		/// </summary>
		private static string GetLookupDisplayValue(UserConnection userConnection, EntitySchemaColumn entitySchemaColumn,
			Guid recordId) {
			string result = string.Empty;
			if (!entitySchemaColumn.IsLookupType) {
				return result;
			}
			if (entitySchemaColumn.IsLookupType && (entitySchemaColumn.ReferenceSchema == null)) {
				return result;
			}
			var query = new EntitySchemaQuery(entitySchemaColumn.ReferenceSchema);
			EntitySchemaQueryColumn displayValueColumn =
				query.AddColumn(entitySchemaColumn.ReferenceSchema.PrimaryDisplayColumn.Name);
			Entities.Entity displayRecord = query.GetEntity(userConnection, recordId);
			if (displayRecord == null) {
				return result;
			}
			result = displayRecord.GetTypedColumnValue<string>(displayValueColumn.Name);
			if (result == null) {
				return string.Empty;
			}
			return HttpUtility.JavaScriptStringEncode(result);
		}

		/// <summary>
		/// Const default values become JavaScript literals. Date-time columns produce a new Date
		/// expression: a null value becomes new Date(0), otherwise a quoted string in a format
		/// ending in Z for UTC-kind columns. UTC-kind columns pass the current user's time zone to
		/// Serialize, and other kinds pass TimeZoneInfo.Utc. Other types go through
		/// ServiceStackTextHelper.
		/// </summary>
		private static string SerializeColumnConstDefValue(EntitySchemaColumn column, UserConnection userConnection) {
			string result;
			object value = column.DefValue.Value;
			var dateTimeDataValueType = column.DataValueType as DateTimeDataValueType;
			if (dateTimeDataValueType != null) {
				bool isUtc = dateTimeDataValueType.Kind == DateTimeValueKind.Utc;
				string dateTimeFormat = isUtc ? "yyyy-MM-dd'T'HH:mm:ss.fffZ" : "yyyy-MM-dd'T'HH:mm:ss.fff";
				TimeZoneInfo timeZone = isUtc ? userConnection.CurrentUser.TimeZone : TimeZoneInfo.Utc;
				string dateValue = value != null ? "\"" + DateTimeDataValueType.Serialize(value, dateTimeFormat, timeZone) + "\"" :
					"0";
				result = "new Date(" + dateValue + ")";
			} else {
				result = ServiceStackTextHelper.Serialize(value);
			}
			return result;
		}

		/// <summary>
		/// Builds one column object literal. Fixed fields end with a comma and newline up to
		/// isValueCloneable; each optional field then adds its own leading comma, so the object
		/// never ends with a trailing comma. The closing brace is written last.
		/// </summary>
		private static string GenerateClientEntitySchemaColumnMetaData(UserConnection userConnection,
			EntitySchemaColumn entitySchemaColumn) {
			var resultBuilder = new StringBuilder();
			resultBuilder.AppendFormat("\t\t\t\t{0}: {{{1}", entitySchemaColumn.Name, _newLine);
			resultBuilder.AppendFormat("\t\t\t\t\tuId: \"{0}\",{1}", entitySchemaColumn.UId, _newLine);
			resultBuilder.AppendFormat("\t\t\t\t\tname: \"{0}\",{1}", entitySchemaColumn.Name, _newLine);
			// With static file content the caption is a reference into the resources module's
			// localizableStrings, such as NameCaption for a column called Name; otherwise the
			// caption text is inlined and encoded.
			string captionValue = IsUseStaticFileContent(entitySchemaColumn.ParentSchema) ?
				$"resources.localizableStrings.{entitySchemaColumn.Name}Caption" :
				$"\"{HttpUtility.JavaScriptStringEncode(entitySchemaColumn.Caption)}\"";
			resultBuilder.AppendFormat("\t\t\t\t\tcaption: {0},{1}", captionValue, _newLine);
			resultBuilder.AppendFormat("\t\t\t\t\tdataValueType: {0},{1}", entitySchemaColumn.DataValueType.ClientDataValueType,
				_newLine);
			// The usage type enum is written as its numeric value.
			Int16 usageType = Convert.ToInt16(entitySchemaColumn.UsageType);
			resultBuilder.AppendFormat("\t\t\t\t\tusageType: {0},{1}", usageType, _newLine);
			resultBuilder.AppendFormat("\t\t\t\t\tisInherited: {0},{1}", Json.ToJson(entitySchemaColumn.IsInherited), _newLine);
			resultBuilder.AppendFormat("\t\t\t\t\tisValueCloneable: {0}", Json.ToJson(entitySchemaColumn.IsValueCloneable));
			// isRequired is written only for a requirement type other than None and is never
			// emitted as false.
			if (entitySchemaColumn.RequirementType != EntitySchemaColumnRequirementType.None) {
				resultBuilder.AppendLine(",");
				resultBuilder.Append("\t\t\t\t\tisRequired: true");
			}
			// Lookup metadata needs the reference schema. A non-empty UId is resolved through the
			// shared cache for columns deserialized from metadata and through the manager
			// otherwise; an empty UId is accepted only when the column is its parent schema's
			// hierarchy column, which makes the schema reference itself.
			if (entitySchemaColumn.DataValueType.IsLookup) {
				// Stays the JavaScript literal null when the reference schema has no primary
				// display column; otherwise it becomes a quoted column name.
				string primaryDisplayColumnName = "null";
				string primaryOrderColumn = string.Empty;
				EntitySchema referenceSchema = null;
				Guid referenceSchemaUId = entitySchemaColumn.ReferenceSchemaUId;
				if (referenceSchemaUId.IsNotEmpty()) {
					referenceSchema = entitySchemaColumn.IsDeserializedFromMetaData
						? _entitySchemaCache.GetOrAdd(referenceSchemaUId, schemaUId => {
							return userConnection.EntitySchemaManager.FindRuntimeInstanceFromMetadata(schemaUId);
						})
						: userConnection.EntitySchemaManager.FindInstanceByUId(referenceSchemaUId);
				} else {
					var parentMetaSchema = (EntitySchema)entitySchemaColumn.ParentMetaSchema;
					if (parentMetaSchema.HierarchyColumn.Name == entitySchemaColumn.Name) {
						referenceSchema = parentMetaSchema;
					}
				}
				if (referenceSchema.PrimaryDisplayColumn != null) {
					primaryDisplayColumnName = $"\"{referenceSchema.PrimaryDisplayColumn.Name}\"";
				}
				if (referenceSchema.PrimaryOrderColumn != null) {
					// Carries its own leading comma and newline because it is appended right after
					// primaryDisplayColumnName in the same line.
					primaryOrderColumn =
						$",{_newLine}\t\t\t\t\t\tprimaryOrderColumnName: \"{referenceSchema.PrimaryOrderColumn.Name}\"";
				}
				if (entitySchemaColumn.IsSimpleLookup) {
					resultBuilder.AppendLine(",");
					resultBuilder.Append("\t\t\t\t\tisSimpleLookup: true");
				}
				resultBuilder.AppendLine(",");
				resultBuilder.AppendLine("\t\t\t\t\tisLookup: true,");
				resultBuilder.AppendFormat("\t\t\t\t\treferenceSchemaName: \"{0}\",{1}", referenceSchema.Name, _newLine);
				resultBuilder.AppendLine("\t\t\t\t\treferenceSchema: {");
				resultBuilder.AppendFormat("\t\t\t\t\t\tname: \"{0}\",{1}", referenceSchema.Name, _newLine);
				resultBuilder.AppendLine("\t\t\t\t\t\tprimaryColumnName: \"" + referenceSchema.PrimaryColumn.Name + "\",");
				resultBuilder.AppendFormat("\t\t\t\t\t\tprimaryDisplayColumnName: {0}{1}{2}", primaryDisplayColumnName,
					primaryOrderColumn, _newLine);
				resultBuilder.Append("\t\t\t\t\t}");
			}
			// Writes defaultValue with a source tag. Const lookups wrap the Guid in a value object
			// and add a display value, queried from the database, only when static file content is
			// off. Other const values are serialized. Settings use the value source text and
			// system values use their name; single quotes are escaped in each case.
			if (entitySchemaColumn.HasDefValue) {
				resultBuilder.AppendLine(",");
				resultBuilder.AppendLine("\t\t\t\t\tdefaultValue: {");
				switch (entitySchemaColumn.DefValue.Source) {
					case EntitySchemaColumnDefSource.Const:
						if (entitySchemaColumn.IsLookupType) {
							resultBuilder.AppendLine("\t\t\t\t\t\tsource: DorraVex.EntitySchemaColumnDefSource.CONST,");
							resultBuilder.AppendLine("\t\t\t\t\t\tvalue: {");
							var defaultValue = entitySchemaColumn.DefValue.Value;
							resultBuilder.AppendFormat("\t\t\t\t\t\t\tvalue: \"{0}\"", defaultValue);
							if (!IsUseStaticFileContent(entitySchemaColumn.ParentSchema)) {
								resultBuilder.Append("," + _newLine);
								// The default value is cast to Guid, so a const lookup default
								// must hold a Guid.
								string displayValue = GetLookupDisplayValue(userConnection, entitySchemaColumn, (Guid)defaultValue)
									.Replace("'", "\\'");
								resultBuilder.AppendFormat("\t\t\t\t\t\t\tdisplayValue: \"{0}\"", displayValue);
							}
							resultBuilder.AppendLine(_newLine + "\t\t\t\t\t\t}");
							resultBuilder.Append("\t\t\t\t\t}");
						} else {
							string constValue = SerializeColumnConstDefValue(entitySchemaColumn, userConnection).Replace("'", "\\'");
							resultBuilder.AppendLine("\t\t\t\t\t\tsource: DorraVex.EntitySchemaColumnDefSource.CONST,");
							resultBuilder.AppendFormat("\t\t\t\t\t\tvalue: {0}{1}", constValue, _newLine);
							resultBuilder.Append("\t\t\t\t\t}");
						}
						break;
					case EntitySchemaColumnDefSource.Settings:
						resultBuilder.AppendLine("\t\t\t\t\t\tsource: DorraVex.EntitySchemaColumnDefSource.SETTINGS,");
						string settingsValue = entitySchemaColumn.DefValue.ValueSource.ToString().Replace("'", "\\'");
						resultBuilder.AppendFormat("\t\t\t\t\t\tvalue: \"{0}\"{1}", settingsValue, _newLine);
						resultBuilder.Append("\t\t\t\t\t}");
						break;
					case EntitySchemaColumnDefSource.SystemValue:
						resultBuilder.AppendLine("\t\t\t\t\t\tsource: DorraVex.EntitySchemaColumnDefSource.SYSTEM_VALUE,");
						string systemValue = entitySchemaColumn.DefValue.SystemValue.Name.Replace("'", "\\'");
						resultBuilder.AppendFormat("\t\t\t\t\t\tvalue: \"{0}\"{1}", systemValue, _newLine);
						resultBuilder.Append("\t\t\t\t\t}");
						break;
				}
			}
			// Every column's data value type is cast to DBDataValueType to read size and
			// precision.
			var dbProperties = (DBDataValueType) entitySchemaColumn.DataValueType;
			int sizeValue = dbProperties.DBSize;
			// For example, an indexed column with size 500 is reported as 450, a non-indexed one
			// keeps 500, and a size of 0 is omitted entirely.
			if (entitySchemaColumn.IsIndexed && sizeValue > MaxIndexedColumnSize) {
				sizeValue = MaxIndexedColumnSize;
			}
			if (sizeValue > 0) {
				resultBuilder.AppendLine(",");
				resultBuilder.AppendFormat("\t\t\t\t\tsize: {0}", sizeValue);
			}
			int precision = dbProperties.DBPrecision;
			// Precision is emitted only when positive, with the same leading-comma pattern.
			if (precision > 0) {
				resultBuilder.AppendLine(",");
				resultBuilder.AppendFormat("\t\t\t\t\tprecision: {0}", precision);
			}
			resultBuilder.AppendFormat("{0}\t\t\t\t}}", _newLine);
			return resultBuilder.ToString();
		}

		/// <summary>
		/// Keeps images accepted by the filter, or all images for module and unit-test module
		/// schemas, and formats each with ResourceImageTemplate.
		/// </summary>
		private Collection<string> GetSchemaImages(ClientUnitSchema schema, Func<ImageListSchemaItem, bool> filterFn) {
			var images = new Collection<string>();
			foreach (ImageListSchemaItem image in schema.Images) {
				if (GetIsCurrentSchemaImageOrModule(schema, filterFn, image)) {
					string resourceLine = ImageDecorator.GetImageDescriptor(image, schema.Name, Culture);
					string imageDefinition = string.Format(ResourceImageTemplate, image.Name, resourceLine);
					images.Add(imageDefinition);
				}
			}
			return images;
		}

		/// <summary>
		/// Emits only images created in this schema's real UId, each on a new line with a comma
		/// before every item but the first. The return value tells GetClassLocalizableStringsText
		/// whether its first string needs a leading comma.
		/// </summary>
		private bool GetClassLocalizableImagesText(ClientUnitSchema schema, StringBuilder sb) {
			bool addComma = false;
			foreach (ImageListSchemaItem image in schema.Images) {
				if (image.CreatedInSchemaUId != schema.RealUId) {
					continue;
				}
				if (addComma) {
					sb.Append(",");
				}
				sb.AppendLine();
				string resourceLine = ImageDecorator.GetImageDescriptor(image, schema.Name, Culture);
				sb.AppendFormat(ResourceImageTemplate, image.Name, resourceLine);
				addComma = true;
			}
			return addComma;
		}

		/// <summary>
		/// Writes a localizableImages style variable. The empty check looks at all images, so when
		/// the filter rejects every image the braces are still written with an empty line between
		/// them.
		/// </summary>
		private void AppendSchemaImages(ICollection<string> schemaSource, ClientUnitSchema schema, string variableName,
			Func<ImageListSchemaItem, bool> getIsCurrentSchemaImage) {
			if (schema.Images.Count == 0) {
				ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, "var " + variableName + "={};");
				return;
			}
			ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, "var " + variableName + "={");
			IEnumerable<string> images = GetSchemaImages(schema, getIsCurrentSchemaImage);
			ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, string.Join("," + _newLine, images));
			ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, "};");
		}

		/// <summary>
		/// Emits an AMD define for the 'NameResources' module. The two callbacks must declare
		/// localizableStrings and localizableImages before the return line, which refers to both
		/// variables.
		/// </summary>
		private void GenerateSchemaResourcesBlock(ICollection<string> schemaSource, string schemaPackageName,
			Action<ICollection<string>> appendLocalizableStrings, Action<ICollection<string>> appendSchemaImages) {
			ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, "define(" + string.Format(ResourceNameTemplate,
				schemaPackageName) + ", ['DorraVex'], function(DorraVex) {");
			appendLocalizableStrings.Invoke(schemaSource);
			appendSchemaImages.Invoke(schemaSource);
			ClientUnitSchemaDecoratorHelper.AddLine(schemaSource,
				"return {localizableStrings:localizableStrings,localizableImages:localizableImages};");
			ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, "});");
		}

		/// <summary>
		/// Looks up the value for Culture with fallback; an empty or missing value gives an empty
		/// string, otherwise the value is JavaScript-encoded.
		/// </summary>
		private string GetEncodedLocalizableStringValue(SchemaLocalizableString schemaLocalizableString) {
			string result = schemaLocalizableString.Value.GetCultureValueWithFallback(Culture, false).
				IsNotNullOrEmpty() ? HttpUtility.JavaScriptStringEncode(
				schemaLocalizableString.Value.GetCultureValueWithFallback(Culture, false)) : string.Empty;
			return result;
		}

		/// <summary>
		/// Merges strings across the hierarchy and formats each as name: 'value' with single
		/// quotes, unlike the double quotes of ResourceLocalizableStringTemplate.
		/// </summary>
		private Collection<string> GetEncodedLocalizableStrings(IEnumerable<ClientUnitSchema> schemasHierarchy,
			ICollection<SchemaLocalizableString> schemaLocalizableStrings) {
			List<SchemaLocalizableString> targetSchemaLocalizableStrings =
				GetAllSchemaLocalizableStrings(schemasHierarchy, schemaLocalizableStrings);
			var strings = new Collection<string>();
			foreach (SchemaLocalizableString item in targetSchemaLocalizableStrings) {
				string resourceLine = GetEncodedLocalizableStringValue(item);
				string localizableString = string.Format("\t{0}: '{1}'", item.Name, resourceLine);
				strings.Add(localizableString);
			}
			return strings;
		}

		/// <summary>
		/// Starts with the supplied resources whose ModifiedInSchemaUId belongs to any hierarchy
		/// schema. It then walks each schema's own strings and adds those that are its own (or all
		/// of them for modules) when no result already has that name. The first entry for a name
		/// wins: if Caption is already in the supplied set, an ancestor's Caption is skipped.
		/// </summary>
		private List<SchemaLocalizableString> GetAllSchemaLocalizableStrings(
			IEnumerable<ClientUnitSchema> schemas,
			ICollection<SchemaLocalizableString> resources) {
			List<Guid> schemaUIds = schemas.Select(schema => schema.RealUId).ToList();
			List<SchemaLocalizableString> result =
				resources.Where(resource => schemaUIds.Contains(resource.ModifiedInSchemaUId)).ToList();
			foreach (ClientUnitSchema schema in schemas) {
				foreach (SchemaLocalizableString resource in schema.LocalizableStrings) {
					if (!IsCurrentSchemaMetaItemOrModule(schema, resource)) {
						continue;
					}
					if (result.All(item => item.Name != resource.Name)) {
						result.Add(resource);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// An item is inherited only when the schema has a parent and the item was last modified in
		/// some other schema.
		/// </summary>
		private bool IsMetaItemInherited(ClientUnitSchema schema, IMetaItem resource) {
			return schema.HasParentSchema && resource.ModifiedInSchemaUId != schema.RealUId;
		}

		/// <summary>
		/// Modules and unit-test modules accept every item whether or not it is inherited.
		/// </summary>
		private bool IsCurrentSchemaMetaItemOrModule(ClientUnitSchema schema, IMetaItem resource) {
			return !IsMetaItemInherited(schema, resource) ||
				schema.SchemaType == ClientUnitSchemaType.Module ||
				schema.SchemaType == ClientUnitSchemaType.UnitTestModule;
		}

		/// <summary>
		/// Modules and unit-test modules accept every image regardless of the filter.
		/// </summary>
		private bool GetIsCurrentSchemaImageOrModule(ClientUnitSchema schema, Func<ImageListSchemaItem, bool> filterFn,
			ImageListSchemaItem image) {
			return filterFn(image)
				|| schema.SchemaType == ClientUnitSchemaType.Module
				|| schema.SchemaType == ClientUnitSchemaType.UnitTestModule;
		}

		/// <summary>
		/// The empty check uses the passed collection, but the encoding function decides what is
		/// written, so the object body may contain a different set of strings.
		/// </summary>
		private void AppendLocalizableStrings(ICollection<string> schemaSource, string variableName,
			ICollection<SchemaLocalizableString> localizableStrings,
			Func<ICollection<SchemaLocalizableString>, Collection<string>> getEncodedLocalizableStrings) {
			if (localizableStrings.Count == 0) {
				ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, "var " + variableName + "={};");
				return;
			}
			ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, "var " + variableName + "={");
			Collection<string> strings = getEncodedLocalizableStrings(localizableStrings);
			ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, string.Join("," + _newLine, strings));
			ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, "};");
		}

		/// <summary>
		/// Writes every localizable string of the schema; a comma precedes each one except the
		/// first, unless images were already written, in which case the first one gets a comma as
		/// well.
		/// </summary>
		private void GetClassLocalizableStringsText(ClientUnitSchema schema, StringBuilder sb, bool addComma) {
			bool result = addComma;
			foreach (SchemaLocalizableString localizableString in schema.LocalizableStrings) {
				sb.Append(result ? "," : string.Empty);
				sb.AppendLine();
				string resourceLine = GetEncodedLocalizableStringValue(localizableString);
				sb.AppendFormat(ResourceLocalizableStringTemplate, localizableString.Name, resourceLine);
				result = true;
			}
		}

		private string GetClassResourcesText(ClientUnitSchema schema) {
			if (schema.LocalizableStrings.Count == 0 && schema.Images.Count == 0) {
				return string.Empty;
			}
			var sb = new StringBuilder();
			sb.AppendLine("\t\t// Autogenerated Code (Start)");
			bool addComma = GetClassLocalizableImagesText(schema, sb);
			GetClassLocalizableStringsText(schema, sb, addComma);
			sb.AppendLine(_newLine);
			sb.AppendLine("\t\t// Autogenerated Code (End)");
			return sb.ToString();
		}

		/// <summary>
		/// Loads schemas in parallel, from the most derived UId backwards. Index 0 is the last UId.
		/// Break stops new higher indexes after a schema that does not extend its parent, but some
		/// may already be running; AddSchemasFromConcurrentDictionary discards those, so the result
		/// matches the sequential version.
		/// </summary>
		private Collection<ClientUnitSchema> GetSchemaHierarchyParallel(Collection<Guid> realUIds,
			Func<Guid, ClientUnitSchema> getSchema) {
			var schemas = new Collection<ClientUnitSchema>();
			var concurrentSchemas = new ConcurrentDictionary<long, ClientUnitSchema>();
			var options = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount };
			Parallel.ForEach(realUIds.Reverse(), options, (realUId, state, index) => {
				ClientUnitSchema clientUnitSchema = getSchema(realUId);
				concurrentSchemas.TryAdd(index, clientUnitSchema);
				if (!clientUnitSchema.ExtendParent) {
					state.Break();
				}
			});
			AddSchemasFromConcurrentDictionary(schemas, concurrentSchemas);
			return schemas;
		}

		/// <summary>
		/// Walks from the last UId to the first, inserting each schema at the front, and stops
		/// after including the first schema that does not extend its parent. For UIds A, B, C where
		/// C extends and B does not, the result is B, C and A is never loaded.
		/// </summary>
		private Collection<ClientUnitSchema> GetSchemaHierarchy(Collection<Guid> realUIds,
			Func<Guid, ClientUnitSchema> getSchema) {
			var schemas = new Collection<ClientUnitSchema>();
			for (int i = (realUIds.Count - 1); i >= 0; i--) {
				Guid realUId = realUIds[i];
				ClientUnitSchema clientUnitSchema = getSchema(realUId);
				schemas.Insert(0, clientUnitSchema);
				if (!clientUnitSchema.ExtendParent) {
					break;
				}
			}
			return schemas;
		}

		/// <summary>
		/// Modules in an application without UseExtendClientUnit stand alone. Otherwise the
		/// manager's UId list drives loading, and an empty list yields just the given schema.
		/// </summary>
		private Collection<ClientUnitSchema> GetSchemaHierarchy(ClientUnitSchema schema) {
			var schemas = new Collection<ClientUnitSchema>();
			if (schema.SchemaType == ClientUnitSchemaType.Module &&
					!schema.SystemUserConnection.AppConnection.UseExtendClientUnit) {
				schemas.Add(schema);
				return schemas;
			}
			ClientUnitSchemaManager schemaManager = schema.ClientUnitSchemaManager;
			Collection<Guid> realUIds = schemaManager.GetSchemaHierarchy(schema.UId);
			if (realUIds.IsNotEmpty()) {
				// Virtual hook called before any hierarchy schema is loaded; this class leaves it
				// empty.
				InitializeCurrentPrincipal();
				// Chooses the loading call: without static content, FindInstanceFromMetaData; with
				// static content and either no async generation or content already generated, the
				// manager item through the system user connection; otherwise the locking lookup.
				Func<Guid, ClientUnitSchema> getSchema = realUId =>
					!GlobalAppSettings.UseStaticFileContent
					? schemaManager.FindInstanceFromMetaData(realUId)
					: !GlobalAppSettings.UseAsyncStaticContentGeneration || !schema.IsStaticContentNotGenerated
						? schemaManager.GetItemFromMetaData(realUId, _appConnection.SystemUserConnection, false).Instance
						: schemaManager.FindInstanceFromMetaDataWithLock(realUId);
				// The parallel loader is used only when both static content and async generation
				// are on.
				if (GlobalAppSettings.UseStaticFileContent && GlobalAppSettings.UseAsyncStaticContentGeneration) {
					schemas = GetSchemaHierarchyParallel(realUIds, getSchema);
				} else {
					schemas = GetSchemaHierarchy(realUIds, getSchema);
				}
			} else {
				schemas.Add(schema);
			}
			return schemas;
		}

		/// <summary>
		/// Taking keys in ascending order, from most derived outward, and inserting each at the
		/// front restores base-first order; it stops at the first schema that does not extend its
		/// parent, which drops any extra entries loaded past the Break.
		/// </summary>
		private void AddSchemasFromConcurrentDictionary(Collection<ClientUnitSchema> schemas,
			ConcurrentDictionary<long, ClientUnitSchema> concurrentSchemas) {
			foreach (var item in concurrentSchemas.OrderBy(t => t.Key)) {
				schemas.Insert(0, item.Value);
				if (!item.Value.ExtendParent) {
					return;
				}
			}
		}

		private void AddStructures(ClientUnitSchema schema, IEnumerable<ClientUnitSchema> schemasHierarchy,
			ICollection<string> schemaSource) {
			if (GlobalAppSettings.FeatureUseParallelSchemaBuilding) {
				string structureLine = $"DorraVex.configuration.Structures[\"{schema.Name}\"] = {{";
				structureLine += "innerHierarchyStack: [";
				structureLine += string.Join(", ", schemasHierarchy.Select(s => $"\"{GetSchemaHierarchicalName(schema, s)}\""));
				structureLine += "]";
				if (schema.HasParentSchema) {
					Guid parentSchemaUId = schema.ParentSchemaUId;
					string structureParent = schema.Manager.GetItemByUId(parentSchemaUId).Name;
					structureLine += $", structureParent: \"{structureParent}\"";
				}
				structureLine += "};";
				ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, structureLine);
			}
			string extendedName = null;
			// Shared by all GetParentSchemaUId calls in this loop, so parent UIds resolve through
			// schemas emitted earlier.
			var parentToChildMap = new Dictionary<Guid, Guid>();
			foreach (var clientUnitSchema in schemasHierarchy) {
				if (clientUnitSchema.SchemaType == ClientUnitSchemaType.Module) {
					continue;
				}
				string schemaName = GetSchemaHierarchicalName(schema, clientUnitSchema);
				string parentSchemaUId = GetParentSchemaUId(clientUnitSchema, parentToChildMap);
				string structure = string.Format(clientUnitSchema.AutogeneratedCode ?? string.Empty, schemaName,
					clientUnitSchema.SchemaDifferences, clientUnitSchema.UId, schemaName, parentSchemaUId,
					clientUnitSchema.ExtendParent.ToString().ToLowerInvariant());
				// From the second emitted structure on, the default base view model extend is
				// replaced with the previous structure's hierarchical name, which chains the
				// structures in hierarchy order.
				if (!string.IsNullOrEmpty(extendedName)) {
					structure = structure.Replace(StructureExtendParameter, "extend:\"" + extendedName + "\"");
				}
				string parentSchemaName = string.Empty;
				Guid parentSchemaId = clientUnitSchema.ParentSchemaUId;
				// No parent name is written for an empty parent or the base schema. An extending
				// schema names the previously emitted structure, and any other schema names its
				// parent item from the manager.
				if (parentSchemaId.IsNotEmpty() && parentSchemaId != ClientUnitSchema.BaseSchemaUId) {
					if (clientUnitSchema.ExtendParent) {
						parentSchemaName = extendedName;
					} else {
						parentSchemaName = clientUnitSchema.Manager.GetItemByUId(parentSchemaId).Name;
					}
				}
				// A null caption becomes empty; after FormatForJavaScript, single quotes are
				// turned into escaped double quotes so that they stay inside the double-quoted
				// value.
				string schemaCaption = (clientUnitSchema.Caption) + string.Empty;
				// Inserts caption and parent name immediately before the schemaName key, which the
				// template must contain for the insertion to happen.
				structure = structure.Replace("schemaName:",
					$"schemaCaption: \"{StringUtilities.FormatForJavaScript(schemaCaption).Replace("'", "\\\"")}\", " +
					$"parentSchemaName: \"{parentSchemaName}\", schemaName:");
				extendedName = schemaName;
				ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, structure);
			}
		}

		/// <summary>
		/// The requested schema gets the full resources block under its own name; every other
		/// hierarchy schema gets an empty block under its package-suffixed name, so the resource
		/// modules its body references still exist.
		/// </summary>
		private void AddResources(ClientUnitSchema schema, IEnumerable<ClientUnitSchema> schemasHierarchy,
			ICollection<string> schemaSource) {
			GenerateFullSchemaResourcesBlock(schemaSource, schema, schemasHierarchy);
			foreach (var additionSchema in schemasHierarchy) {
				if (additionSchema.RealUId == schema.RealUId) {
					continue;
				}
				string schemaName = GetSchemaHierarchicalName(schema, additionSchema);
				GenerateEmptyResourcesBlock(schemaSource, additionSchema, schemaName);
			}
		}

		/// <summary>
		/// Strings always encode to nothing and the image filter rejects everything. For module and
		/// unit-test module schemas, however, GetIsCurrentSchemaImageOrModule still accepts all
		/// images, so only their strings come out empty.
		/// </summary>
		private void GenerateEmptyResourcesBlock(ICollection<string> schemaSource, ClientUnitSchema schema,
			string schemaName) {
			Func<ICollection<SchemaLocalizableString>, Collection<string>> getEncodedLocalizableStrings =
				schemaLocalizableStrings => new Collection<string>();
			Action<ICollection<string>> appendLocalizableStrings = schemaSourceCollection =>
				AppendLocalizableStrings(schemaSourceCollection, "localizableStrings", schema.LocalizableStrings,
				getEncodedLocalizableStrings);
			Func<ImageListSchemaItem, bool> getIsCurrentSchemaImage = image => false;
			Action<ICollection<string>> appendSchemaImages = schemaSourceCollection =>
				AppendSchemaImages(schemaSourceCollection, schema, "localizableImages", getIsCurrentSchemaImage);
			GenerateSchemaResourcesBlock(schemaSource, schemaName, appendLocalizableStrings, appendSchemaImages);
		}

		/// <summary>
		/// Strings are merged across the whole hierarchy, and images are kept when they were last
		/// modified in any hierarchy schema.
		/// </summary>
		private void GenerateFullSchemaResourcesBlock(ICollection<string> schemaSource, ClientUnitSchema currentSchema,
			IEnumerable<ClientUnitSchema> schemasHierarchy) {
			List<Guid> schemaUIds =
				schemasHierarchy.Select(clientUnitSchema => clientUnitSchema.RealUId).ToList();
			Func<ICollection<SchemaLocalizableString>, Collection<string>> getEncodedLocalizableStrings =
				schemaLocalizableStrings => GetEncodedLocalizableStrings(schemasHierarchy, schemaLocalizableStrings);
			Action<ICollection<string>> appendLocalizableStrings = schemaSourceCollection =>
				AppendLocalizableStrings(schemaSourceCollection, "localizableStrings", currentSchema.LocalizableStrings,
				getEncodedLocalizableStrings);
			Func<ImageListSchemaItem, bool> getIsCurrentSchemaImage = image => schemaUIds.Contains(image.ModifiedInSchemaUId);
			Action<ICollection<string>> appendSchemaImages = schemaSourceCollection =>
				AppendSchemaImages(schemaSourceCollection, currentSchema, "localizableImages", getIsCurrentSchemaImage);
			GenerateSchemaResourcesBlock(schemaSource, currentSchema.Name, appendLocalizableStrings, appendSchemaImages);
		}

		/// <summary>
		/// The requested schema keeps its plain name; any other schema gets its package name
		/// appended, so AccountPage from package Custom becomes AccountPageCustom. This keeps
		/// module names of ancestors distinct from the requested one.
		/// </summary>
		private string GetSchemaHierarchicalName(ClientUnitSchema requestedSchema, ClientUnitSchema schema) {
			string schemaName = schema.Name;
			string schemaPackageName = schema.ClientUnitSchemaManager.GetItemByRealUId(schema.RealUId).PackageName;
			if (schema.RealUId != requestedSchema.RealUId) {
				schemaName += schemaPackageName;
			}
			return schemaName;
		}

		/// <summary>
		/// Modules keep only dependencies created in their real UId; other schemas keep those
		/// created in either their UId or their real UId. Each is resolved by UId through the
		/// manager named in the dependency.
		/// </summary>
		private IEnumerable<ISchemaManagerItem> GetDependOnSchemaItems(ClientUnitSchema schema) {
			var schemaItems = new Collection<ISchemaManagerItem>();
			SchemaManagerProvider schemaManagerProvider = schema.SchemaManagerProvider;
			foreach (ClientUnitSchemaDependency schemaDependency in schema.Dependencies) {
				if (schema.SchemaType == ClientUnitSchemaType.Module && schemaDependency.CreatedInSchemaUId != schema.RealUId) {
					continue;
				}
				if (schemaDependency.CreatedInSchemaUId != schema.UId && schemaDependency.CreatedInSchemaUId != schema.RealUId) {
					continue;
				}
				ISchemaManagerItem dependItem =
					(ISchemaManagerItem)schemaManagerProvider.GetManager(schemaDependency.ManagerName).GetItemByUId(schemaDependency.
						SchemaUId);
				schemaItems.Add(dependItem);
			}
			return schemaItems;
		}

		/// <summary> Get parent schema original UId because when solution is deserialized
		/// schema parent has another UId. </summary>
		/// <param name="clientUnitSchema"> Client unit schema</param>
		private string GetParentSchemaUId(ClientUnitSchema clientUnitSchema, Dictionary<Guid, Guid> parentToChildMap) {
			// Follows the chain of recorded replacements. If base P is extended first by C1, P
			// maps to C1; a later C2 whose parent is P resolves to C1 and then adds C1 to C2. The
			// loop ends only on a UId that is not a key, so the Add never meets a duplicate.
			// Children of the base schema get an empty string.
			Guid parentOriginalUId;
			Guid parentUId = clientUnitSchema.ParentSchemaUId;
			while (parentToChildMap.TryGetValue(parentUId, out parentOriginalUId)) {
				parentUId = parentOriginalUId;
			}
			if (clientUnitSchema.ExtendParent) {
				parentToChildMap.Add(parentUId, clientUnitSchema.UId);
			}
			return clientUnitSchema.ParentSchemaUId != ClientUnitSchema.BaseSchemaUId ? parentUId.ToString() : string.Empty;
		}

		/// <summary>
		/// Collects messages from module descriptors, from the item up through its real parent
		/// items, and skips any message equal to one already collected, so a child's entry wins.
		/// The climb stops at the first item that is not a module.
		/// </summary>
		private ClientUnitSchemaMessageCollection GetItemMessages(ISchemaManagerItem item,
			ClientUnitSchemaMessageCollection messages = null) {
			if (messages == null) {
				messages = new ClientUnitSchemaMessageCollection();
			}
			var descriptor = item.Descriptor as ClientUnitSchemaManagerItemDescriptor;
			if (descriptor == null || descriptor.SchemaType != ClientUnitSchemaType.Module) {
				return messages;
			}
			foreach (var message in descriptor.Messages) {
				if (messages.Find(messageItem => messageItem.Equals(message)) == null) {
					messages.Add(message);
				}
			}
			if (GuidUtilities.IsNotEmpty(item.RealParentItemUId)) {
				var ParentItem = (ISchemaManagerItem) item.Manager.GetItemByRealUId(item.RealParentItemUId);
				GetItemMessages(ParentItem, messages);
			}
			return messages;
		}

		/// <summary>
		/// A null body is treated as empty, which AddBodies and AddExtendBodies then skip.
		/// </summary>
		private string GetBody(ClientUnitSchema schema) {
			return schema.Body ?? string.Empty;
		}

		/// <summary>
		/// For each hierarchy schema other than the requested one, emits a core.setModuleDescriptor
		/// call registering its package-suffixed resource module with that schema's hashed path and
		/// isResourceModule set to true.
		/// </summary>
		private IEnumerable<string> GetResourceModuleDescriptors(ClientUnitSchema schema,
			IEnumerable<ClientUnitSchema> schemaHierarchy) {
			return from schemaInHierarchy in schemaHierarchy where schemaInHierarchy.RealUId != schema.RealUId let schemaName
				= GetSchemaHierarchicalName(schema, schemaInHierarchy) let schemaPath =
				GetSchemaPath(schemaInHierarchy) let resourceModuleDescriptorLine = "core.setModuleDescriptor("
				+ string.Format(ResourceNameTemplate, schemaName) + ", {path: \"" + schemaPath +
				"\", isResourceModule: true});" + _newLine select resourceModuleDescriptorLine;
		}

		/// <summary>
		/// In extend mode the bodies are handled by AddExtendBodies. Otherwise each body's define
		/// header has the quoted schema and structure names replaced with double-quoted
		/// hierarchical names, and the whole body has its quoted structure and resource module
		/// names replaced. With static content, empty resource blocks are written here for
		/// ancestors, because AddResources was not run.
		/// </summary>
		private void AddBodies(ClientUnitSchema schema, IEnumerable<ClientUnitSchema> schemasHierarchy,
			ICollection<string> schemaSource) {
			if (schema.SystemUserConnection.AppConnection.UseExtendClientUnit) {
				AddExtendBodies(schema, schemasHierarchy, schemaSource);
				return;
			}
			// The last hierarchy entry is computed only for diagnostics; the dump below is
			// produced for any other entry whose hierarchical name came out equal to its plain
			// name.
			ClientUnitSchema parentClientUnitSchema = null;
			if (_logBundle.IsDebugEnabled) {
				parentClientUnitSchema = schemasHierarchy.Last();
			}
			foreach (var clientUnitSchema in schemasHierarchy) {
				string schemaName = GetSchemaHierarchicalName(schema, clientUnitSchema);
				if (IsUseStaticFileContent(schema) && (clientUnitSchema.RealUId != schema.RealUId)) {
					GenerateEmptyResourcesBlock(schemaSource, clientUnitSchema, schemaName);
				}
				if (_logBundle.IsDebugEnabled) {
					string clientUnitSchemaName = clientUnitSchema.Name;
					if ((schemaName == clientUnitSchemaName) && clientUnitSchema != parentClientUnitSchema) {
						Func<ClientUnitSchema, string, string> getClientUnitSchemaInfo = (unitSchema, info) =>
							$"{info}:Name={unitSchema.Name}:RealUId={unitSchema.RealUId}:UId={unitSchema.UId}:PackageUId={unitSchema.PackageUId}";
						Func<ISchemaManagerItem<ClientUnitSchema>, string, string> getItemInfo = (schemaItem, info) =>
							$"{info}:Name={schemaItem.Name}:RealUId={schemaItem.RealUId}:UId={schemaItem.UId}:PackageUId={schemaItem
								.PackageUId}:Extend={schemaItem.ExtendParent}:Id={schemaItem.Id}:PackageName={schemaItem.PackageName
								}:PackagePos={schemaItem.PackagePosition}";
						var stackTrace = new StringBuilder();
						stackTrace.AppendLine(getClientUnitSchemaInfo(schema, "Schema"));
						stackTrace.AppendLine(getClientUnitSchemaInfo(clientUnitSchema, "HierarchicalSchema"));
						stackTrace.AppendLine("_appConnection.SystemUserConnection.ClientUnitSchemaManager");
						ClientUnitSchemaManager schemaManagerMetaData = _appConnection.SystemUserConnection.ClientUnitSchemaManager;
						stackTrace.AppendLine("AllItems = " + schemaManagerMetaData.AllItems.Count);
						ClientUnitSchema clientUnitSchemaMetaDataCache = schemaManagerMetaData.FindInstanceByUId(schema.UId);
						stackTrace.AppendLine(getClientUnitSchemaInfo(clientUnitSchemaMetaDataCache, "SchemaFromCache"));
						ClientUnitSchema clientUnitSchemaMetaData = schemaManagerMetaData.FindInstanceByUId(schema.UId, false);
						stackTrace.AppendLine(getClientUnitSchemaInfo(clientUnitSchemaMetaData, "SchemaFromMetaData"));
						var schemaItemMetaData =
							schemaManagerMetaData.FindItem(item => item.Name == clientUnitSchemaName);
						stackTrace.AppendLine(getItemInfo(schemaItemMetaData, "SchemaItem"));
						schemaManagerMetaData.AllItems
							.Where(item => item.Name == clientUnitSchemaName)
							.ForEach(item => stackTrace.AppendLine(getItemInfo(item, "SchemaAllItem")));
						stackTrace.AppendLine("SystemUserConnection.GetSchemaManager(\"ClientUnitSchemaManager\")");
						var schemaManager = (ClientUnitSchemaManager)_appConnection.SystemUserConnection
							.GetSchemaManager(
							"ClientUnitSchemaManager");
						stackTrace.AppendLine("AllItems = " + schemaManager.AllItems.Count);
						ClientUnitSchema clientUnitSchemaCache = schemaManager.FindInstanceByUId(schema.UId);
						stackTrace.AppendLine(getClientUnitSchemaInfo(clientUnitSchemaCache, "SchemaFromCache"));
						ClientUnitSchema clientUnitSchemaFromMetaData = schemaManager.FindInstanceByUId(schema.UId, false);
						stackTrace.AppendLine(getClientUnitSchemaInfo(clientUnitSchemaFromMetaData, "SchemaFromMetaData"));
						ISchemaManagerItem<ClientUnitSchema> schemaItem = schemaManager.FindItem(item =>
							item.Name == clientUnitSchemaName);
						stackTrace.AppendLine(getItemInfo(schemaItem, "SchemaItem"));
						schemaManager.AllItems
							.Where(item => item.Name == clientUnitSchemaName)
							.ForEach(item => stackTrace.AppendLine(getItemInfo(item, "SchemaAllItem")));
						stackTrace.AppendLine(Environment.StackTrace);
						_logBundle.Debug(stackTrace);
					}
				}
				string body = GetBody(clientUnitSchema);
				if (string.IsNullOrEmpty(body)) {
					continue;
				}
				// Only the text between the first define and the following function is treated as
				// the header, so names in the dependency list are rewritten but names in the
				// function body are not changed by this step.
				string header = StringUtilities.Between(body, "define", "function");
				if (!string.IsNullOrEmpty(header)) {
                    var schemaNames = new Dictionary<string, string> {
                        { clientUnitSchema.Name, schemaName },
                        { string.Format(StructureNameTemplate, clientUnitSchema.Name).Trim('\''), string.Format(StructureNameTemplate,
                            schemaName).Trim('\'') }
                    };
                    string newHeader = header;
                    foreach (var schemaNamePair in schemaNames) {
				    	newHeader = Regex.Replace(newHeader,
				    		$"(\\\"|\\'){schemaNamePair.Key}(\\\"|\\')", $"\"{schemaNamePair.Value}\"");
				    }
                    body = body.Replace(header, newHeader);
                }
				// The body-wide replacement covers only the single-quoted forms produced by the
				// templates.
				body = body.Replace(string.Format(StructureNameTemplate, clientUnitSchema.Name), string.Format(StructureNameTemplate,
					schemaName)).Replace(string.Format(ResourceNameTemplate, clientUnitSchema.Name), string.Format(ResourceNameTemplate,
						schemaName));
				ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, body);
			}
		}

		/// <summary>
		/// Rewrites the header, the Ext.define opening and alternateClassName to the hierarchical
		/// name, and injects class resources right after the opening brace. The parent class
		/// placeholder is replaced with the previous schema's name. Schemas with empty bodies are
		/// skipped and do not update lastSchemaName, so the next body extends the last schema that
		/// produced one.
		/// </summary>
		private void AddExtendBodies(ClientUnitSchema schema, IEnumerable<ClientUnitSchema> schemas,
			ICollection<string> schemaSource) {
			string lastSchemaName = string.Empty;
			foreach (var clientUnitSchema in schemas) {
				string schemaName = GetSchemaHierarchicalName(schema, clientUnitSchema);
				string body = GetBody(clientUnitSchema);
				if (string.IsNullOrEmpty(body)) {
					continue;
				}
				string header = StringUtilities.Between(body, "define", "function");
				string badClassBody = StringUtilities.Between(body, "Ext.define(", "{") + "{";
				string defaultNameClassName = StringUtilities.Between(body, "alternateClassName:", ",");
				if (!string.IsNullOrEmpty(header)) {
					var newHeader = header.Replace(clientUnitSchema.Name, schemaName);
					body = body.Replace(header, newHeader);
				}
				if (!string.IsNullOrEmpty(badClassBody)) {
					var newBody = badClassBody.Replace(clientUnitSchema.Name, schemaName);
					body = body.Replace(badClassBody, newBody + _newLine + GetClassResourcesText(clientUnitSchema));
				}
				if (!string.IsNullOrEmpty(defaultNameClassName)) {
					var newBody = defaultNameClassName.Replace(clientUnitSchema.Name, schemaName);
					body = body.Replace(defaultNameClassName, newBody);
				}
				body = body.Replace(string.Format(StructureNameTemplate, clientUnitSchema.Name), string.Format(StructureNameTemplate,
					schemaName));
				body = body.Replace(string.Format(ResourceNameTemplate, clientUnitSchema.Name), string.Format(ResourceNameTemplate,
					schemaName));
				body = body.Replace(ParentClassTemplate, lastSchemaName);
				ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, body);
				lastSchemaName = schemaName;
			}
		}

		/// <summary>
		/// CSS and messages are joined with a separator only when both are present; otherwise
		/// string.Join with an empty separator simply concatenates them. With static content only
		/// those entries are returned, or {} when there are none. Otherwise the quoted path comes
		/// first; with a double-quote identifier quote and no CSS or messages the result is
		/// {"path": "configuration/" followed by the hash}.
		/// </summary>
		private string GetSchemaDescriptor(Schema schema, string identifiersQuote) {
			string moduleCss = GetModuleCss(schema, identifiersQuote);
			string schemaMessages = GetSchemaMessagesContract(schema);
			string commonPackage = string.Join(!string.IsNullOrWhiteSpace(moduleCss) &&
				!string.IsNullOrWhiteSpace(schemaMessages) ? $", {_newLine}\t\t" : string.Empty, moduleCss, schemaMessages);
			if (IsUseStaticFileContent(schema)) {
				return !string.IsNullOrWhiteSpace(commonPackage) ? $"{{{_newLine}\t\t{commonPackage}{_newLine}\t}}" : "{}";
			}
			string schemaPath = $"\"{GetSchemaPath(schema)}\"";
			commonPackage = string.Join(!string.IsNullOrWhiteSpace(commonPackage) ? $", {_newLine}\t\t" : string.Empty, schemaPath,
				commonPackage);
			return $"{{{identifiersQuote}path{identifiersQuote}: {commonPackage}}}";
		}

		/// <summary>
		/// Looks the schema up by name; entity schemas not found that way are built from metadata
		/// by UId, while any other manager throws ItemNotFoundException.
		/// </summary>
		private Schema GetSchemaInstance(ISchemaManager manager, ISchemaManagerItem item) {
			var schema = (Schema)manager.FindInstanceByName(item.Name);
			if (schema == null) {
				var entitySchemaManager = manager as EntitySchemaManager;
				if (entitySchemaManager != null) {
					schema = entitySchemaManager.GetInstanceFromMetaData(item.UId);
				} else {
					throw new ItemNotFoundException((string)new LocalizableString("DorraVex.Core",
						"ManagerItemCollection.Exception.ItemNotFoundBy.Name"), item.Name);
				}
			}
			return schema;
		}

		/// <summary>
		/// An item whose descriptor is missing or not initialized falls back to loading the schema
		/// and using the schema overload; otherwise everything comes from the descriptor.
		/// </summary>
		private string GetSchemaDescriptor(ISchemaManagerItem item, string identifiersQuote) {
			if (item.Descriptor == null || !item.Descriptor.IsInitialized) {
				ISchemaManager manager = _appConnection.Workspace.SchemaManagerProvider.GetManager(item.ManagerName);
				var schema = GetSchemaInstance(manager, item);
				return GetSchemaDescriptor(schema, identifiersQuote);
			}
			string moduleCss = GetModuleCss(item, identifiersQuote);
			string schemaMessages = GetSchemaMessagesContract(item);
			string commonPackage = string.Join(!string.IsNullOrWhiteSpace(moduleCss) &&
				!string.IsNullOrWhiteSpace(schemaMessages) ? $", {_newLine}\t\t" : string.Empty, moduleCss, schemaMessages);
			if (IsUseStaticFileContent(item)) {
				return !string.IsNullOrWhiteSpace(commonPackage) ? "{" + _newLine + "\t\t" + commonPackage + _newLine + "\t}" : "{}";
			}
			string schemaPath = $"\"{GetSchemaPath(item)}\"";
			commonPackage = string.Join(!string.IsNullOrWhiteSpace(commonPackage) ? $", {_newLine}\t\t" : string.Empty, schemaPath,
				commonPackage);
			return $"{{{identifiersQuote}path{identifiersQuote}: {commonPackage}}}";
		}

		/// <summary>
		/// Any existing TestModuleWrapper module is undefined and then redefined; the new
		/// definition records the package UId and opens a require callback for Mock that declares
		/// core. AddTestModuleWrapperEnd must close both blocks.
		/// </summary>
		private void AddTestModuleWrapperStart(ClientUnitSchema schema, ICollection<string> schemaSource) {
			ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, "var isTestModuleDefined = require.defined('TestModuleWrapper');");
			ClientUnitSchemaDecoratorHelper.AddLine(schemaSource,
				"if (isTestModuleDefined) require.undef('TestModuleWrapper');");
			ClientUnitSchemaDecoratorHelper.AddLine(schemaSource,
				"define('TestModuleWrapper', ['DorraVex', 'ext-base'], function() {");
			ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, "DorraVex.TestEnvironmentVariables = DorraVex.TestEnvironmentVariables " +
				"|| {};");
			ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, string.Format("DorraVex.TestEnvironmentVariables.PackageUId = \"{0}\";",
				schema.PackageUId));
			ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, "require([\"Mock\"], function() {");
			ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, "var core = require(\"core-base\");");
		}

		/// <summary>
		/// Loads the test module inside the callback and closes the require and the define. If the
		/// wrapper existed before, it is required again so that the new definition runs.
		/// </summary>
		private void AddTestModuleWrapperEnd(ICollection<string> schemaSource, string schemaName) {
			ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, "core.loadModule('" + schemaName + "');");
			ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, "});");
			ClientUnitSchemaDecoratorHelper.AddLine(schemaSource, "});");
			ClientUnitSchemaDecoratorHelper.AddLine(schemaSource,
				"if (isTestModuleDefined) var a = require(['TestModuleWrapper']);");
		}

		/// <summary>
		/// Gets schema relative path, which is used as a part of absolute url reference to schema.
		/// </summary>
		private string GetSchemaPath(ISchemaManagerItem item) {
			// Entity schema items are recognised by the manager name and get the extra path
			// segment.
			bool isEntitySchemaItem = item.ManagerName == "EntitySchemaManager";
			return BasePath + (isEntitySchemaItem ? "entityschema/" : string.Empty) + GetCommonSchemaHash(item);
		}

		/// <summary>
		/// The culture name is appended after the MD5 of the item hash, so the same schema gets a
		/// different path per culture.
		/// </summary>
		private string DecorateHash(string hash) {
			var saltedHashGenerator = new SaltedHashGenerator();
			return saltedHashGenerator.GenerateMD5Hash(hash) + CultureName;
		}

		/// <summary>
		/// Empty here; derived types can set up the current principal before hierarchy schemas are
		/// loaded.
		/// </summary>
		protected virtual void InitializeCurrentPrincipal() { }

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Empties the shared reference schema cache for every instance.
		/// </summary>
		internal static void ClearEntitySchemaCache() {
			_entitySchemaCache.Clear();
		}

		/// <summary>
		/// With runtime entity schema metadata on, the item hash route is used. Otherwise an MD5 is
		/// taken over the UTF-8 bytes of the descriptor's metadata hash followed by the culture
		/// name.
		/// </summary>
		internal string GetSchemaHash(EntitySchema schema) {
			string itemName = schema.Name;
			ISchemaManagerItem<EntitySchema> item = schema.EntitySchemaManager.GetItemByName(itemName);
			if (GlobalAppSettings.FeatureUseRuntimeEntitySchemaMetadata) {
				return GetCommonSchemaHash(item);
			}
			using (var stream = new MemoryStream(16 * 1024)) {
				var descriptor = (EntitySchemaManagerItemDescriptor)item.Descriptor;
				stream.Write(descriptor.MetaDataHash, _getBytes);
				stream.Write(CultureName, _getBytes);
				return stream.ToArray().GetMD5Hash();
			}
		}

		/// <summary>
		/// Builds a messages object with one entry per message. A Save message that publishes by
		/// broadcast becomes "Save": { "direction": "publish", "mode": "broadcast" }. An empty
		/// string means that there is nothing to add.
		/// </summary>
		internal string GetSchemaMessagesContract(Schema schema) {
			var entitySchema = schema as ClientUnitSchema;
			if (entitySchema == null || HasNoMessages(entitySchema)) {
				return string.Empty;
			}
			string schemaMessages = string.Join("," + _newLine,
				entitySchema.Messages.Select(message => $"\t\t\t\"{message.Name}\": " +
				$"{{ \"direction\": \"{MessageDirectionToString(message.Direction)}\", " +
				$"\"mode\": \"{MessageModeToString(message.Mode)}\" }}"));
			return $"messages: {{{_newLine}{schemaMessages}{_newLine}\t\t}}";
		}

		/// <summary>
		/// Unlike the schema overload, this includes messages inherited from parent module items
		/// through GetItemMessages.
		/// </summary>
		internal string GetSchemaMessagesContract(ISchemaManagerItem item) {
			ClientUnitSchemaMessageCollection schemaMessages = GetItemMessages(item);
			if (schemaMessages.IsNullOrEmpty()) {
				return string.Empty;
			}
			var result = string.Join("," + _newLine, schemaMessages.Select(message => $"\t\t\t\"{message.Name}\":" +
				$" {{ \"direction\": \"{MessageDirectionToString(message.Direction)}\"," +
				$" \"mode\": \"{MessageModeToString(message.Mode)}\" }}"));
			return $"messages: {{{_newLine}{result}{_newLine}\t\t}}";
		}

		internal string GetSchemaPath(Schema schema) {
			return BasePath + (schema is EntitySchema ? "entityschema/" : string.Empty) + GetCommonSchemaHash(schema);
		}

		/// <summary>
		/// Uses the manager item's hash, decorated with MD5 and the culture name.
		/// </summary>
		internal string GetSchemaHash(ClientUnitSchema schema) {
			var item = schema.ManagerItem as ISchemaManagerItem<ClientUnitSchema>;
			string itemHash = item.GetHash();
			return DecorateHash(itemHash);
		}

		internal string GetSchemaHash(ISchemaManagerItem item) {
			string itemHash = item.GetHash();
			return DecorateHash(itemHash);
		}

		/// <summary>
		/// Order of output: test wrapper start, resources (or merged strings under static content),
		/// structures, bodies, test wrapper end, all concatenated without separators. Resource
		/// module descriptors are written only when there is no combination root and the hierarchy
		/// has other schemas; the core declaration from GenerateDescriptorSetters precedes them
		/// because they call core.
		/// </summary>
		internal string DecorateSource(ClientUnitSchema schema, IEnumerable<ISchemaManagerItem> dependOnSchemaItems,
			ClientUnitSchema rootSchemaForCombination = null) {
			var line = new Collection<string>();
			if (schema.SchemaType == ClientUnitSchemaType.UnitTestModule) {
				AddTestModuleWrapperStart(schema, line);
			}
			Collection<ClientUnitSchema> schemasHierarchy = GetSchemaHierarchy(schema);
			#region Resources
			if (!IsUseStaticFileContent(schema)) {
				if (rootSchemaForCombination == null) {
					List<string> resourceModules = GetResourceModuleDescriptors(schema, schemasHierarchy).ToList();
					if (resourceModules.Count > 0) {
						ICollection<string> descriptorSetLines = GenerateDescriptorSetters(dependOnSchemaItems);
						line.AddRange(descriptorSetLines);
						line.AddRange(resourceModules);
					}
				}
				AddResources(schema, schemasHierarchy, line);
			} else {
				// With static content no resource modules are written; instead the schema's own
				// string collection is replaced with the strings merged from the hierarchy.
				ICollection<SchemaLocalizableString> schemaSchemaLocalize = schema.LocalizableStrings;
				IEnumerable<SchemaLocalizableString> localizeCollection =
					GetAllSchemaLocalizableStrings(schemasHierarchy, schemaSchemaLocalize);
				// Safe to clear first because GetAllSchemaLocalizableStrings returns a List built
				// before this call, which clearing the source collection does not empty.
				schemaSchemaLocalize.Clear();
				schemaSchemaLocalize.AddRange(localizeCollection);
			}
			#endregion
			AddStructures(schema, schemasHierarchy, line);
			AddBodies(schema, schemasHierarchy, line);
			if (IsUseStaticFileContent(schema)) {
				// After bodies are produced, cached resources of every hierarchy schema are
				// invalidated.
				schemasHierarchy.ForEach(_schemaResourceInvalidator.InvalidateSchemaResources);
			}
			if (schema.SchemaType == ClientUnitSchemaType.UnitTestModule) {
				AddTestModuleWrapperEnd(line, schema.Name);
			}
			return string.Concat(line);
		}

		/// <summary>
		/// Null is rejected; the result is the hashed path followed by a slash and the schema name.
		/// </summary>
		internal string GetSchemaFullPath(Schema schema) {
			ValidateUtilities.CheckArgumentNull(schema, "schema");
			return GetSchemaPath(schema) + "/" + schema.Name;
		}

		#endregion

		#region Methods: Public Static

		/// <summary>
		/// Format slots: {0} schema name, {1} entity metadata, {2} the resources dependency, {3}
		/// the resources parameter, {4} newline. Both resource parts appear only with static file
		/// content, which is when captions refer to resources.localizableStrings.
		/// </summary>
		public static string DecorateSource(UserConnection userConnection, EntitySchema schema) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			ValidateUtilities.CheckArgumentNull(schema, "schema");
			string entityData = GenerateClientEntitySchemaMetaData(userConnection, schema);
			string resourceDependency = (IsUseStaticFileContent(schema))
				? string.Format(", \"{0}Resources\"", schema.Name)
				: string.Empty;
			return
				string.Format(
					"define(\"{0}\", [\"DorraVex\", \"ext-base\"{2}],{4}" +
					"\tfunction(DorraVex, Ext{3}) {{{4}" +
					"\t\tExt.define(\"DorraVex.data.models.{0}\", {{{4}" +
					"\t\t\textend: \"DorraVex.BaseEntitySchema\",{4}" +
					"\t\t\talternateClassName: \"DorraVex.{0}\",{4}" +
					"\t\t\tsingleton: true,{4}{1}{4}" +
					"\t\t}});{4}" +
					"\t\treturn DorraVex.{0};{4}" +
					"\t}});", schema.Name, entityData, resourceDependency,
					IsUseStaticFileContent(schema) ? ", resources" : string.Empty, _newLine);
		}

		/// <summary>
		/// Writes schema-level properties first, then the column objects, separated by a comma and
		/// a newline. useMasterRecordRights is true exactly when a master record column exists. Key
		/// column names are written only for non-null columns with non-empty names.
		/// </summary>
		public static string GenerateClientEntitySchemaMetaData(UserConnection userConnection,
			EntitySchema entitySchema) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			ValidateUtilities.CheckArgumentNull(entitySchema, "entitySchema");
			var resultBuilder = new StringBuilder(512);
			resultBuilder.AppendFormat("\t\t\tuId: \"{0}\",{1}", entitySchema.UId, _newLine);
			resultBuilder.AppendFormat("\t\t\tname: \"{0}\",{1}", entitySchema.Name, _newLine);
			string captionValue = IsUseStaticFileContent(entitySchema) ?
				$"resources.localizableStrings.{entitySchema.Name}Caption" :
				$"\"{HttpUtility.JavaScriptStringEncode(entitySchema.Caption)}\"";
			resultBuilder.AppendFormat("\t\t\tcaption: {0},{1}", captionValue, _newLine);
			resultBuilder.AppendFormat("\t\t\tadministratedByRecords: {0},{1}",
				Json.ToJson(entitySchema.AdministratedByRecords), _newLine);
			resultBuilder.AppendFormat("\t\t\tadministratedByOperations: {0},{1}",
				Json.ToJson(entitySchema.AdministratedByOperations), _newLine);
			resultBuilder.AppendFormat("\t\t\tisTrackChangesInDB: {0},{1}",
				Json.ToJson(entitySchema.IsTrackChangesInDB), _newLine);
			bool useMasterRecordRights = entitySchema.MasterRecordColumn != null;
			resultBuilder.AppendFormat("\t\t\tuseMasterRecordRights: {0},{1}",
				Json.ToJson(useMasterRecordRights), _newLine);
			resultBuilder.AppendFormat("\t\t\tmasterRecordSchemaName: \"{0}\",{1}",
				entitySchema.MasterRecordSchemaName, _newLine);
			Action<EntitySchemaColumn, string> appendSchemaColumnName = (column, clientName) => {
				if (column != null && column.Name != string.Empty) {
					resultBuilder.AppendFormat("\t\t\t{0}: \"{1}\",{2}", clientName, column.Name, _newLine);
				}
			};
			appendSchemaColumnName(entitySchema.PrimaryColumn, "primaryColumnName");
			appendSchemaColumnName(entitySchema.PrimaryDisplayColumn, "primaryDisplayColumnName");
			appendSchemaColumnName(entitySchema.PrimaryImageColumn, "primaryImageColumnName");
			appendSchemaColumnName(entitySchema.HierarchyColumn, "hierarchicalColumnName");
			resultBuilder.AppendLine("\t\t\tcolumns: {");
			bool addComma = false;
			// The comma flag keeps a separator between columns without leaving one after the last
			// column.
			foreach (EntitySchemaColumn entitySchemaColumn in entitySchema.Columns) {
				if (addComma) {
					resultBuilder.AppendLine(",");
				}
				string columnData = GenerateClientEntitySchemaColumnMetaData(userConnection, entitySchemaColumn);
				resultBuilder.Append(columnData);
				addComma = true;
			}
			resultBuilder.AppendFormat("{0}\t\t\t}}", _newLine);
			return resultBuilder.ToString();
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// An empty identifier quote leaves keys such as path and css unquoted, as in a JavaScript
		/// object.
		/// </summary>
		public string GetSchemaDescriptor(Schema schema) {
			ValidateUtilities.CheckArgumentNull(schema, "schema");
			return GetSchemaDescriptor(schema, string.Empty);
		}

		public string GetSchemaDescriptor(ISchemaManagerItem item) {
			ValidateUtilities.CheckArgumentNull(item, "item");
			return GetSchemaDescriptor(item, string.Empty);
		}

		/// <summary>
		/// A double-quote identifier quote produces JSON-style quoted keys.
		/// </summary>
		public string GenerateJsonDescriptor(Schema schema) {
			ValidateUtilities.CheckArgumentNull(schema, "schema");
			return GetSchemaDescriptor(schema, "\"");
		}

		public string GenerateJsonDescriptor(ISchemaManagerItem item) {
			ValidateUtilities.CheckArgumentNull(item, "item");
			return GetSchemaDescriptor(item, "\"");
		}

		/// <summary>
		/// The items are not used; the result is always the single line declaring core, which the
		/// resource module descriptor lines rely on.
		/// </summary>
		public ICollection<string> GenerateDescriptorSetters(IEnumerable<ISchemaManagerItem> schemaItems) {
			var descriptorSetterContents = new Collection<string>();
			ClientUnitSchemaDecoratorHelper.AddLine(descriptorSetterContents, "var core = require(\"core-base\");");
			return descriptorSetterContents;
		}

		[Obsolete("7.16.4 | Method is not in use and will be removed in upcoming builds")]
		public string DecorateSource(ClientUnitSchema schema, ClientUnitSchema rootSchemaForCombination = null) {
			// Dependencies are gathered only without static content; otherwise null is passed on.
			ValidateUtilities.CheckArgumentNull(schema, "schema");
			IEnumerable<ISchemaManagerItem> dependOnSchemaItems = null;
			if (!IsUseStaticFileContent(schema)) {
				dependOnSchemaItems = GetDependOnSchemaItems(schema);
			}
			return DecorateSource(schema, dependOnSchemaItems, rootSchemaForCombination);
		}

		public string DecorateSource(ClientUnitSchema schema) {
			return DecorateSource(schema, null);
		}

		/// <summary>
		/// Uses the user connection currently supplied by the accessor.
		/// </summary>
		public string DecorateSource(EntitySchema schema) {
			return DecorateSource(_userConnectionAccessor.UserConnection, schema);
		}

		/// <summary>
		/// Client unit schemas and entity schemas have their own hash routes; any other schema
		/// type, or a null hash, throws InvalidOperationException with a localized message.
		/// </summary>
		public string GetCommonSchemaHash(Schema schema) {
			ValidateUtilities.CheckArgumentNull(schema, "schema");
			string hash = null;
			if (schema is ClientUnitSchema clientUnitSchema) {
				hash = GetSchemaHash(clientUnitSchema);
			} else {
				var entitySchema = schema as EntitySchema;
				if (entitySchema != null) {
					hash = GetSchemaHash(entitySchema);
				}
			}
			if (hash == null) {
				throw new InvalidOperationException(string.Format(
					(string)new LocalizableString("DorraVex.Core",
						"ClientUnitSchemaDecorator.CantGetSchemaHash"), schema.Name));
			}
			return hash;
		}

		/// <summary>
		/// Null-checks the item, then throws with a localized message if no hash comes back.
		/// </summary>
		public string GetCommonSchemaHash(ISchemaManagerItem item) {
			ValidateUtilities.CheckArgumentNull(item, "item");
			string hash = GetSchemaHash(item);
			if (hash == null) {
				throw new InvalidOperationException(string.Format(
					(string)new LocalizableString("DorraVex.Core",
						"ClientUnitSchemaDecorator.CantGetSchemaHash"), item.Name));
			}
			return hash;
		}

		/// <summary>
		/// Null is rejected; the result is the item's hashed path, a slash and the item name.
		/// </summary>
		public string GetSchemaFullPath(ISchemaManagerItem item) {
			ValidateUtilities.CheckArgumentNull(item, "item");
			return GetSchemaPath(item) + "/" + item.Name;
		}

		#endregion
	}

}
