/*
 * Builds a dictionary of ProcessParameterInfo entries keyed by map path (a parameter UId,
 * optionally prefixed by an element UId and a dot). Each entry records whether the parameter is
 * computed by script, bound to another parameter, or reads referenced parameters and entity
 * columns. GenerateProcessParameterMappings walks parameterized elements, then the process's own
 * parameters. Macros, constant-value references and analyzed script code add paths to MapPathes
 * and SubParameterMetaPathes, and later passes resolve those paths into more entries.
 * ParametrizedSchemaElements caches element lookups throughout, and ExtraProcessParameters holds
 * entity column mapping items that are merged last. TryGenerate runs the abstract Generate with
 * safe generation mode off, so lookup failures throw and become a validation error.
 */
namespace DorraVex.Core.Process
{
	#region Usings

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Text.RegularExpressions;
	using DorraVex.Common;
	using DorraVex.CodeAnalyzer;
	using System.Collections;
	using global::Common.Logging;
	using DorraVex.Core.Entities;

	#endregion

	/// <summary>
	/// The process schema generator to transformation business process model
	/// to FlowSchemaActivity tree.
	/// </summary>
	public abstract class BaseFlowSchemaGenerator<T> : IFlowSchemaGenerator
		where T : BaseProcessSchema
	{
		#region Constants: Public

		public const string ActivityResultParameterName = "ActivityResult";

		public const string ResultParameterParameterName = "ResultParameter";

		public const string ResultDecisionsParameterName = "ResultDecisions";

		public const string PressedButtonCodeParameterName = "PressedButtonCode";

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// A null schema is rejected here because every lookup in the class goes through Schema.
		/// </summary>
		protected BaseFlowSchemaGenerator(T schema) {
			ValidateUtilities.CheckArgumentNull(schema, "schema");
			Schema = schema;
		}

		#endregion

		#region Classes

		/// <summary>
		/// Collects the pieces that TryGetParameterMapPath reads from the dot-separated segments of
		/// a meta path. Each piece starts as an empty string, so the IsNotNullOrEmpty checks treat
		/// a missing segment kind as absent rather than as null.
		/// </summary>
		private class MatchedData
		{
			#region Constructors

			internal MatchedData() {
				ParameterProperty = string.Empty;
				ElementProperty = string.Empty;
				SubParameterMetaPath = string.Empty;
			}

			#endregion

			#region Properties

			internal string ParameterProperty { get; set; }
			internal string ElementProperty { get; set; }
			internal string SubParameterMetaPath { get; set; }

			#endregion
		}

		/// <summary>
		/// Describes one entity column resolved from a column meta path. When the entity schema or
		/// the column is not found, ErrorInfo is set, and Name and ColumnValueName fall back to the
		/// raw meta path.
		/// </summary>
		private class SchemaColumnInfo {
			#region Properties

			internal Guid DataValueTypeUId { get; set; }

			internal string Name { get; set; }

			internal string ColumnValueName { get; set; }

			internal Guid UId { get; set; }

			internal string EntitySchemaName { get; set; }

			internal Guid EntitySchemaUId { get; set; }

			internal ProcessParameterErrorInfo ErrorInfo { get; set; }

			#endregion
		}

		#endregion

		#region Fields

		/// <summary>
		/// ExpressionConvertors.
		/// </summary>
		protected readonly List<ExpressionConverter> BaseExpressionConvertors = new List<ExpressionConverter>(
			FlowSchemaGeneratorUtilities.ExpressionConvertors);

		/// <summary>
		/// Maps a parameter map path to the set of entity column meta paths referenced on that
		/// parameter. AddMapPathes fills it, and UpdateSubParameterMetaPathValues turns each entry
		/// into a sub-parameter info. It is never cleared, so the entries accumulate over the
		/// generator's lifetime.
		/// </summary>
		protected readonly Dictionary<string, HashSet<string>> SubParameterMetaPathes
			= new Dictionary<string, HashSet<string>>();

		/// <summary>
		/// Receives the parameter infos built from entity column mapping collection items.
		/// GenerateProcessParameterMappings appends them only after all elements and process
		/// parameters have been processed.
		/// </summary>
		protected readonly Dictionary<string, ProcessParameterInfo> ExtraProcessParameters
			= new Dictionary<string, ProcessParameterInfo>();

		/// <summary>
		/// Accumulates map paths of parameters referenced by macros or constant values. Every call
		/// of the collection-based FillProcessParameterMappings re-resolves the whole set,
		/// including paths added while handling earlier elements.
		/// </summary>
		protected readonly HashSet<string> MapPathes = new HashSet<string>();

		/// <summary>
		/// Matches one Parameter token holding a 36-character braced identifier (the length of a
		/// hyphenated Guid string), optionally preceded by Element tokens that each end with a dot.
		/// The lazy quantifier keeps the leading Element part as short as the match allows.
		/// </summary>
		protected readonly Regex RegexParameterValue = new Regex(@"(?:\[Element:\{[\w\d\-]{36}\}\]\.)*?" +
			@"\[Parameter:\{[\w\d\-]{36}\}\]");

		/// <summary>
		/// Same shape as RegexParameterValue, but it also captures the parameter identifier and any
		/// trailing EntityColumn tokens. A match therefore carries the column chain that later
		/// becomes a sub-parameter meta path.
		/// </summary>
		protected readonly Regex RegexEntityColumnParameterValue = new Regex(@"(?:\[Element:\{[\w\d\-]{36}\}\]\.)*?" +
			@"\[Parameter:\{([\w\d\-]{36})\}\](\.\[EntityColumn:\{([\w\d\-]{36})\}\])*");

		/// <summary>
		/// Cache of schema elements by UId. It is filled by GenerateProcessParameterMappings and by
		/// the Find/Get lookups, so repeated lookups do not search Schema.BaseElements again.
		/// </summary>
		protected readonly Dictionary<Guid, IProcessElementMetaInfo> ParametrizedSchemaElements
				= new Dictionary<Guid, IProcessElementMetaInfo>();

		protected readonly ILog Log = LogManager.GetLogger("Process");

		#endregion

		#region Fields: Private
		/// <summary>
		/// Characters stripped from the ends of identifiers and parameter values. This lets a value
		/// wrapped in braces, zero-width spaces or spaces still compare equal to the bare macro
		/// text in GetIsProcessParameterBinding.
		/// </summary>
		private static readonly char[] _charsToTrim = new[] {'{', '}', ZeroWidthSpaceCharacter, ' '};

		/// <summary>
		/// Defaults to true. TryGenerate sets it to false only for the duration of Generate.
		/// </summary>
		private bool _useSafeGenerationMode = true;
		#endregion

		#region Methods: Private

		#region Methods: Private, Static

		/// <summary>
		/// Sequence flows are never parameterized. Elements whose BpmnElementName is "UT", "FT" or
		/// "SP" count as parameterized regardless of their type; any other element counts as
		/// parameterized only if it implements IProcessParametersMetaInfo. Callers cast
		/// parameterized elements to IProcessElementMetaInfo, so such elements must implement it or
		/// the cast throws.
		/// </summary>
		private static bool GetIsNotParameterizedElement(BaseProcessSchemaElement schemaFlowElement) {
			if (schemaFlowElement.IsSequenceFlow) {
				return true;
			}
			string elementName = schemaFlowElement.BpmnElementName;
			if (elementName == "UT" || elementName == "FT" || elementName == "SP") {
				return false;
			}
			return !(schemaFlowElement is IProcessParametersMetaInfo);
		}

		/// <summary>
		/// Produces "uid." so that concatenating a parameter UId gives keys of the form
		/// "elementUId.parameterUId". Guid.ToString uses the hyphenated lowercase format.
		/// </summary>
		private static string GetKeyPrefix(Guid uId) {
			return uId.ToString() + ".";
		}

		/// <summary>
		/// Reads the PropertyName and Item groups of the parser regex, trimming braces, zero-width
		/// spaces and spaces from the item. When several segments of the same kind appear, the last
		/// one wins. A PropertyValue segment only matters when it is "Caption"; it then selects the
		/// process caption parameter.
		/// </summary>
		private static void FillMatchedData(MatchedData matchedData, Match propertyMatch) {
			string propertyName = propertyMatch.Groups["PropertyName"].Value;
			string item = propertyMatch.Groups["Item"].Value;
			item = item.Trim(_charsToTrim);
			switch (propertyName) {
				case "Element":
					matchedData.ElementProperty = item;
					break;
				case "Parameter":
					matchedData.ParameterProperty = item;
					break;
				case "EntityColumn":
					matchedData.SubParameterMetaPath = item;
					break;
				case "PropertyValue":
					if (item == "Caption") {
						matchedData.ParameterProperty = BaseProcessSchema.CaptionParameterUId.ToString();
					}
					break;
			}
		}

		/// <summary>
		/// Parses the last dot-separated segment as a Guid. For "a.b" it returns Guid(b), and it
		/// throws FormatException when that segment is not a Guid.
		/// </summary>
		private static Guid GetLastColumnMetaPath(string columnMetaPath) {
			Guid lastGuidColumnMetaPath = new Guid(columnMetaPath.Split('.').Last());
			return lastGuidColumnMetaPath;
		}

		/// <summary>
		/// The warning is written whether or not safe mode is on, so design-time logs record every
		/// unresolved column even when generation continues.
		/// </summary>
		private static void WriteToDesignLog(string parameterName, string elementName,
				ProcessParameterErrorInfo errorInfo) {
			string debugMessage = "The \"" + elementName + "\" element has an invalid value" +
				string.Format(" for the parameter \"{0}\". Internal data: \"{1}\"", parameterName, errorInfo);
			CommonProcessUtilities.ProcessDesignLog.Warn(debugMessage);
		}
		
		#endregion

		#region Methods: NotStatic

		/// <summary>
		/// Resolves each collected map path to its schema parameter and silently skips paths that
		/// no longer resolve. A new info, and the optional action, applies only to paths not yet in
		/// the dictionary. Sub-parameter entries are added for existing paths as well, so column
		/// references found later still get registered.
		/// </summary>
		private void FillProcessParameterMappings(Dictionary<string, ProcessParameterInfo> parametersMapInfo,
				IEnumerable<string> mapPaths, Action<ProcessParameterInfo> action = null) {
			foreach (string mapPath in mapPaths) {
				ProcessSchemaParameter schemaParameter = FindSchemaParameter(mapPath);
				if (schemaParameter == null) {
					continue;
				}
				ProcessParameterInfo parameterInfo = null;
				if (!parametersMapInfo.TryGetValue(mapPath, out parameterInfo)) {
					parameterInfo = CreateProcessParameterInfo(schemaParameter);
					action?.Invoke(parameterInfo);
					parametersMapInfo.Add(mapPath, parameterInfo);
				}
				UpdateSubParameterMetaPathValues(parameterInfo, mapPath, parametersMapInfo, schemaParameter);
			}
		}

		/// <summary>
		/// An empty parameter UId means the option is not configured, so nothing is added. Paths
		/// already present in parametersInfo are skipped because they need no extended entry.
		/// </summary>
		private static void AddMapPath(HashSet<string> mapPaths, Dictionary<string, ProcessParameterInfo> parametersInfo,
				Guid parameterUId, Guid elementUId) {
			if (parameterUId.IsEmpty()) {
				return;
			}
			string processParameterPath = FlowSchemaGeneratorUtilities.GetProcessParameterPath(parameterUId, elementUId);
			if (!parametersInfo.ContainsKey(processParameterPath)) {
				mapPaths.Add(processParameterPath);
			}
		}

		/// <summary>
		/// Adds a map path for every item property of the collection parameter, all prefixed with
		/// the activity UId. An unknown parameter UId adds nothing.
		/// </summary>
		private static void AddMapPaths(HashSet<string> mapPaths, Dictionary<string, ProcessParameterInfo> parametersInfo,
				ProcessSchemaActivity schemaActivity, Guid parameterUId) {
			var collectionInfo = schemaActivity.Parameters.FindByUId(parameterUId);
			if (collectionInfo != null) {
				foreach (ProcessSchemaParameter itemParameter in collectionInfo.ItemProperties) {
					AddMapPath(mapPaths, parametersInfo, itemParameter.UId, schemaActivity.UId);
				}
			}
		}

		/// <summary>
		/// An empty UId stands for the process itself and yields null. Elements that are found are
		/// cached, while misses are not cached, so a later lookup searches the schema again.
		/// </summary>
		private IProcessElementMetaInfo FindProcessElementMetaInfo(Guid schemaElementUId) {
			if (schemaElementUId.IsEmpty()) {
				return null;
			}
			if (ParametrizedSchemaElements.TryGetValue(schemaElementUId, out IProcessElementMetaInfo schemaElement)) {
				return schemaElement;
			}
			schemaElement = Schema.BaseElements.FindByUId(schemaElementUId) as IProcessElementMetaInfo;
			if (schemaElement == null) {
				return null;
			}
			ParametrizedSchemaElements[schemaElementUId] = schemaElement;
			return schemaElement;
		}

		/// <summary>
		/// An empty element UId selects the process schema's own parameters; otherwise it selects
		/// the element's parameters. Nested parameters are included in both cases. The result is
		/// null when the element does not exist or is not an IProcessElementMetaInfo.
		/// </summary>
		private IEnumerable<ProcessSchemaParameter> FindSchemaParameters(Guid schemaElementUId) {
			if (schemaElementUId.IsEmpty()) {
				return Schema.ForceGetParameters().GetParametersWithNested();
			}
			return FindProcessElementMetaInfo(schemaElementUId)?.ForceGetParameters().GetParametersWithNested();
		}

		/// <summary>
		/// Получает схему целевого параметра <seealso cref="ProcessSchemaParameter"/> по обратной ссылке <paramref name="parameterMapInfo"/>.
		/// </summary>
		/// <param name="parameterMapInfo">Информация о обратной ссылке на целевой параметр.</param>
		/// <returns>Схема целевого параметра. Если параметр не найден, <c>null</c>.</returns>
		/// <remarks>
		/// Обратная ссылка может указывать на параметр в схеме процесса или на параметр элемента схемы процесса.
		/// </remarks>
		private ProcessSchemaParameter FindSchemaParameter(ProcessParameterMapInfo parameterMapInfo) {
			// An empty SchemaElementUId makes the search use the process schema's parameters
			// instead of an element's.
			Guid schemaElementUId = parameterMapInfo.SchemaElementUId;
			IEnumerable<ProcessSchemaParameter> schemaParameters = FindSchemaParameters(schemaElementUId);
			if (schemaParameters == null) {
				return null;
			}
			var targetParameterUId = parameterMapInfo.ParameterUId;
			var schemaParameter = schemaParameters.FirstOrDefault(parameter => parameter.UId == targetParameterUId);
			return schemaParameter;
		}

		/// <summary>
		/// Получает схему целевого параметра <seealso cref="ProcessSchemaParameter"/> по пути к параметру.
		/// </summary>
		/// <param name="parameterMapPath">Путь к параметру в виде обратной ссылки.</param>
		/// <returns>Схема целевого параметра. Если параметр не найден, <c>null</c>.</returns>
		/// <remarks>
		/// Для парсинга пути <paramref name="parameterMapPath"/> используется <seealso cref="FlowSchemaGeneratorUtilities.CreateProcessParameterMapInfo(string)"/>.
		/// </remarks>
		private ProcessSchemaParameter FindSchemaParameter(string parameterMapPath) {
			ProcessParameterMapInfo parameterMapInfo = FlowSchemaGeneratorUtilities.CreateProcessParameterMapInfo(parameterMapPath);
			return FindSchemaParameter(parameterMapInfo);
		}

		/// <summary>
		/// For each column meta path recorded against this map path, the column is resolved on the
		/// parameter's reference entity schema. ColumnValueName is mapped to the column meta path
		/// in SubParameterMetaPathSet, and a typed sub-parameter info is stored under the combined
		/// path. The ContainsValue check prevents adding the same column twice when the method runs
		/// again for the same parameter. Without it, Dictionary.Add would throw on the repeated
		/// keys.
		/// </summary>
		private void UpdateSubParameterMetaPathValues(ProcessParameterInfo parameterInfo, string mapPath,
				IDictionary<string, ProcessParameterInfo>parametersMapInfo, ProcessSchemaParameter schemaParameter) {
			if (!SubParameterMetaPathes.TryGetValue(mapPath, out HashSet<string> subParameterMetaPathes)) {
				return;
			}
			if (parameterInfo.SubParameterMetaPathSet == null) {
				parameterInfo.SubParameterMetaPathSet = new Dictionary<string, string>();
			}
			foreach (string columnMetaPath in subParameterMetaPathes) {
				if (StringUtilities.IsNullOrEmpty(columnMetaPath)
						|| parameterInfo.SubParameterMetaPathSet.ContainsValue(columnMetaPath)) {
					continue;
				}
				SchemaColumnInfo schemaColumnInfo = GetSchemaColumnInfo(schemaParameter.ReferenceSchemaUId,
					schemaParameter.ReferenceSchemaName, columnMetaPath);
				ProcessParameterMapInfo parameterMapInfo = FlowSchemaGeneratorUtilities.CreateProcessParameterMapInfo(mapPath);
				IProcessElementMetaInfo processSchemaElement = GetParametrizedProcessSchemaElement(parameterMapInfo.SchemaElementUId);
				// In non-safe mode this throws for an unknown schema or column. In safe mode it
				// only logs, and the fallback info (raw meta path as name) is used.
				HandleErrorInfo(processSchemaElement.Name, schemaParameter.Name, columnMetaPath, schemaColumnInfo);
				parameterInfo.SubParameterMetaPathSet.Add(schemaColumnInfo.ColumnValueName, columnMetaPath);
				var processParameterInfo = new ProcessParameterInfo {
					Name = processSchemaElement.Name + schemaParameter.Name + schemaColumnInfo.ColumnValueName,
					Source = ProcessSchemaParameterValueSource.None,
					DataValueTypeUId = schemaColumnInfo.DataValueTypeUId,
					ErrorInfo = schemaColumnInfo.ErrorInfo
				};
				string subParameterMapPath = FlowSchemaGeneratorUtilities.GetProcessParameterPath(mapPath, columnMetaPath);
				parametersMapInfo.Add(subParameterMapPath, processParameterInfo);
			}
		}

		/// <summary>
		/// With no error, nothing happens. Otherwise the warning is always logged; safe mode then
		/// returns so generation continues. Outside safe mode, it throws a
		/// ProcessParameterValidateException whose description comes from the exception type
		/// matching the error kind.
		/// </summary>
		private void HandleErrorInfo(string elementName, string parameterName, string columnMetaPath,
				SchemaColumnInfo schemaColumnInfo) {
			if (schemaColumnInfo.ErrorInfo == null) {
				return;
			}
			WriteToDesignLog(parameterName, elementName, schemaColumnInfo.ErrorInfo);
			ProcessParameterErrorInfo errorInfo = schemaColumnInfo.ErrorInfo;
			if (UseSafeGenerationMode) {
				return;
			}
			string errorDescription = errorInfo.ErrorType == ProcessParameterInfoErrorType.EntitySchemaNotFound
				? new EntitySchemaNotFoundException(schemaColumnInfo.EntitySchemaUId).Message
				: new EntitySchemaColumnNotFoundException(schemaColumnInfo.EntitySchemaUId,
					schemaColumnInfo.EntitySchemaName, columnMetaPath).Message;
			throw new ProcessParameterValidateException(elementName, parameterName, errorDescription);
		}

		/// <summary>
		/// Context attached to column lookup errors, identifying the package, the entity schema and
		/// the process schema being generated.
		/// </summary>
		private Dictionary<string, string> GetErrorData(Guid packageUId, Guid schemaUId, string schemaName) {
			return new Dictionary<string, string>() {
				{ "PackageUId", packageUId.ToString() },
				{ "EntitySchemaUId", schemaUId.ToString() },
				{ "EntitySchemaName", schemaName },
				{ "BaseProcessSchemaUId", Schema.UId.ToString() },
				{ "BaseProcessSchemaName", Schema.Name }
			};
		}

		/// <summary>
		/// The entity schema is looked up by UId or name within the process schema's package. A
		/// missing schema and a missing column each produce a fallback info with ErrorInfo set.
		/// Only the missing-column case records ColumnMetaPath in the error data.
		/// </summary>
		private SchemaColumnInfo GetSchemaColumnInfo(Guid schemaUId, string schemaName, string columnMetaPath) {
			EntitySchema entitySchemaByUIdOrName = GeneratorUtilities.FindEntitySchemaByUIdOrName(
				Schema.PackageUId, schemaUId, schemaName, Schema.SystemUserConnection);
			if (entitySchemaByUIdOrName == null) {
				return GetSchemaColumnInfo(schemaUId, schemaName, columnMetaPath,
					ProcessParameterInfoErrorType.EntitySchemaNotFound);
			}
			EntitySchemaColumn schemaColumn = entitySchemaByUIdOrName.FindSchemaColumnByMetaPath(columnMetaPath);
			if (schemaColumn != null) {
				return new SchemaColumnInfo {
					UId = schemaColumn.UId,
					Name = schemaColumn.Name,
					ColumnValueName = schemaColumn.ColumnValueName,
					DataValueTypeUId = schemaColumn.DataValueTypeUId,
					EntitySchemaUId = schemaUId,
					EntitySchemaName = schemaName
				};
			}
			SchemaColumnInfo schemaColumnInfo = GetSchemaColumnInfo(schemaUId, schemaName, columnMetaPath,
				ProcessParameterInfoErrorType.EntitySchemaColumnNotFound);
			schemaColumnInfo.ErrorInfo.ErrorData["ColumnMetaPath"] = columnMetaPath;
			return schemaColumnInfo;
		}

		/// <summary>
		/// Builds the fallback info. UId comes from the last meta path segment, and Name and
		/// ColumnValueName are the raw meta path, so callers can still form keys and names.
		/// </summary>
		private SchemaColumnInfo GetSchemaColumnInfo(Guid schemaUId, string schemaName, string columnMetaPath,
				ProcessParameterInfoErrorType errorType) {
			var schemaColumnInfo = new SchemaColumnInfo();
			schemaColumnInfo.UId = GetLastColumnMetaPath(columnMetaPath);
			schemaColumnInfo.Name = columnMetaPath;
			schemaColumnInfo.ColumnValueName = columnMetaPath;
			schemaColumnInfo.EntitySchemaUId = schemaUId;
			schemaColumnInfo.EntitySchemaName = schemaName;
			schemaColumnInfo.ErrorInfo = new ProcessParameterErrorInfo {
				ErrorType = errorType,
				ErrorData = GetErrorData(Schema.PackageUId, schemaUId, schemaName)
			};
			return schemaColumnInfo;
		}

		/// <summary>
		/// Direct parameters are handled before nested ones, and then all MapPathes gathered so far
		/// are resolved. The composite-list flag is set last, so it lands on whichever entry
		/// already exists for that path instead of being replaced by a later assignment.
		/// </summary>
		private void FillProcessParameterMappings(Dictionary<string, ProcessParameterInfo> parametersMapInfo,
				ProcessSchemaParameterCollection schemaParameters, Guid schemaElementUId) {
			// Process-level parameters (empty element UId) are keyed by their bare UId, and
			// element parameters by "elementUId.parameterUId".
			string keyPrefix = schemaElementUId.IsEmpty()
				? string.Empty
				: GetKeyPrefix(schemaElementUId);
			foreach (ProcessSchemaParameter schemaParameter in schemaParameters) {
				FillProcessParameterMappingValues(parametersMapInfo, schemaElementUId, schemaParameter, keyPrefix);
			}
			foreach (ProcessSchemaParameter schemaParameter in schemaParameters.GetNestedParameters()) {
				FillProcessParameterMappingValues(parametersMapInfo, schemaElementUId, schemaParameter, keyPrefix);
			}
			FillProcessParameterMappings(parametersMapInfo, MapPathes);

			foreach (ProcessSchemaParameter schemaParameter in schemaParameters) {
				FillHasCollectionWithOneElement(parametersMapInfo, schemaParameter, keyPrefix);
			}
		}

		/// <summary>
		/// Dispatches on the parameter's source. None is ignored. Entity column mapping collections
		/// become extra parameters. Constant values are scanned for parameter references. Script
		/// values become infos with resolved macros. Every other source is ignored. The data type
		/// check comes before the constant check, so a mapping collection is never scanned as a
		/// constant.
		/// </summary>
		private void FillProcessParameterMappingValues(
				Dictionary<string, ProcessParameterInfo> parametersMapInfo, Guid schemaElementUId,
				ProcessSchemaParameter schemaParameter, string keyPrefix) {
			ProcessSchemaParameterValue targetValue = schemaParameter.SourceValue;
			string targetParameterValue = targetValue.Value;
			ProcessSchemaParameterValueSource targetSource = targetValue.Source;
			if (targetSource == ProcessSchemaParameterValueSource.None) {
				return;
			}
			if (targetValue.DataValueTypeUId == DataValueType.EntityColumnMappingCollectionDataValueTypeUId) {
				FillEntityColumnExtraParameters(schemaElementUId, schemaParameter);
				return;
			}
			if (targetSource == ProcessSchemaParameterValueSource.ConstValue) {
				FillDataSourceFilterMapPaths(MapPathes, targetParameterValue);
				return;
			}
			if (targetSource != ProcessSchemaParameterValueSource.Script) {
				return;
			}
			var parameterInfo = CreateProcessParameterInfo(schemaParameter);
			FillProcessParameterInfo(parametersMapInfo, schemaParameter.UId, schemaParameter.CreatedInSchemaUId,
				parameterInfo, keyPrefix);
			HandleErrorInfoWhenExists(parameterInfo, schemaElementUId, schemaParameter);
		}

		/// <summary>
		/// Applies only to composite object list parameters that have no source of their own and
		/// have at least one item property with a script source. Such a parameter gets an entry,
		/// created if missing, with HasCollectionWithOneElement set.
		/// </summary>
		private void FillHasCollectionWithOneElement(
				Dictionary<string, ProcessParameterInfo> parametersMapInfo, ProcessSchemaParameter schemaParameter,
				string keyPrefix) {
			var dataValueTypeUId = schemaParameter.DataValueTypeUId;
			if (schemaParameter.SourceValue.Source != ProcessSchemaParameterValueSource.None
				|| dataValueTypeUId != DataValueType.CompositeObjectListDataValueTypeUId) {
				return;
			}
			bool isScriptItemsExists = false;
			foreach (ProcessSchemaParameter itemData in schemaParameter.ItemProperties) {
				ProcessSchemaParameterValue itemValue = itemData.SourceValue;
				isScriptItemsExists = isScriptItemsExists
					|| (itemValue.Source == ProcessSchemaParameterValueSource.Script);
			}
			if (!isScriptItemsExists) {
				return;
			}
			string mapPath = schemaParameter.UId.ToString();
			mapPath = GetParameterMapPath(keyPrefix, mapPath);
			if (!parametersMapInfo.TryGetValue(mapPath, out ProcessParameterInfo processParameterInfo)) {
				processParameterInfo = CreateProcessParameterInfo(schemaParameter);
				parametersMapInfo[mapPath] = processParameterInfo;
			}
			processParameterInfo.HasCollectionWithOneElement = true;
		}

		/// <summary>
		/// Any ErrorInfo, such as the one HandleNotFoundTargetParameter records, aborts generation.
		/// The element name is included in the exception when the element can be resolved.
		/// </summary>
		private void HandleErrorInfoWhenExists(ProcessParameterInfo parameterInfo, Guid schemaElementUId,
				ProcessSchemaParameter schemaParameter) {
			ProcessParameterErrorInfo errorInfo = parameterInfo.ErrorInfo;
			if (errorInfo != null) {
				IProcessElementMetaInfo schemaElement = FindProcessElementMetaInfo(schemaElementUId);
				if (schemaElement != null) {
					throw new ProcessParameterValidateException(schemaElement.Name, schemaParameter.Name, 
						errorInfo.ToString());
				}
				throw new ProcessParameterValidateException(schemaParameter.Name, errorInfo.ToString());
			}
		}

		/// <summary>
		/// The element is resolved first so that a deserialization failure can name it in the
		/// wrapped exception. Only items with no value or a script value become extra parameters.
		/// Their name joins element, parameter and column names, and their key is
		/// "elementUId.parameterUId." followed by the column UId.
		/// </summary>
		private void FillEntityColumnExtraParameters(Guid schemaElementUId, ProcessSchemaParameter schemaParameter) {
			IProcessElementMetaInfo schemaElement = GetParametrizedProcessSchemaElement(schemaElementUId);
			EntityColumnMappingCollection collectionMapping;
			try {
				collectionMapping = EntityColumnMappingCollection.DeserializeValue(schemaParameter.SourceValue);
			} catch (Exception exc) {
				throw new ProcessParameterValidateException(schemaElement.Name, schemaParameter.Name, exc.Message, exc);
			}
			foreach (EntityColumnMappingItem item in collectionMapping) {
				ProcessSchemaParameterValue targetValue = item.Value;
				// Mapping items with no value are treated like script items with an empty
				// value.
				if (targetValue == null || targetValue.Source == ProcessSchemaParameterValueSource.Script) {
					// An empty schema name makes the entity schema lookup depend on the item's
					// SchemaUId alone.
					SchemaColumnInfo schemaColumnInfo = GetSchemaColumnInfo(item.SchemaUId, string.Empty, 
						item.ColumnMetaPath);
					HandleErrorInfo(schemaElement.Name, schemaParameter.Name, item.ColumnMetaPath, schemaColumnInfo);
					string targetParameterName = schemaElement.Name + schemaParameter.Name + schemaColumnInfo.Name;
					var parameterInfo = new ProcessParameterInfo {
						Name = targetParameterName,
						Source = ProcessSchemaParameterValueSource.Script,
						Value = targetValue?.Value ?? string.Empty,
						DataValueTypeUId = schemaColumnInfo.DataValueTypeUId,
						InitialValue = targetValue?.Value ?? string.Empty,
						InitialSource = ProcessSchemaParameterValueSource.Script,
						ErrorInfo = schemaColumnInfo.ErrorInfo
					};
					string keyPrefix = GetKeyPrefix(schemaElementUId) + GetKeyPrefix(schemaParameter.UId);
					FillProcessParameterInfo(ExtraProcessParameters, schemaColumnInfo.UId, Guid.Empty,
						parameterInfo, keyPrefix);
				}
			}
		}

		/// <summary>
		/// Null or empty constants reference nothing. Both regexes run over the same text, and
		/// because results go into sets, paths found by both are stored once; only the
		/// entity-column regex can contribute column chains.
		/// </summary>
		private void FillDataSourceFilterMapPaths(HashSet<string> mapPaths, string sourceParameterValue) {
			if (StringUtilities.IsNullOrEmpty(sourceParameterValue)) {
				return;
			}
			MatchCollection parameterValueMatches = RegexParameterValue.Matches(sourceParameterValue);
			MatchCollection parameterWithEntityColumnValueMatches = 
				RegexEntityColumnParameterValue.Matches(sourceParameterValue);
			FillParameterMapPaths(mapPaths, parameterValueMatches);
			FillParameterMapPaths(mapPaths, parameterWithEntityColumnValueMatches);
		}

		/// <summary>
		/// Each whole match is parsed into a map path and an optional sub-parameter meta path. When
		/// StringUtilities.Between finds non-empty text between \" markers in the match, that inner
		/// text is parsed instead. Matches that yield neither an element nor a parameter are
		/// skipped.
		/// </summary>
		private void FillParameterMapPaths(HashSet<string> mapPaths, MatchCollection parameterValueMatches) {
			foreach (Match parameterValueMatch in parameterValueMatches) {
				string parameterMetaPath = parameterValueMatch.Groups[0].Value;
				string nextCalculateModuleColumnValue = StringUtilities.Between(parameterMetaPath, @"\""", @"\""");
				if (StringUtilities.IsNotNullOrEmpty(nextCalculateModuleColumnValue)) {
					parameterMetaPath = nextCalculateModuleColumnValue;
				}
				if (TryGetParameterMapPath(parameterMetaPath, out ProcessParameterMapInfo parameterMapInfo)) {
					string mapPath = parameterMapInfo.MapPath;
					string subParameterMetaPath = parameterMapInfo.SubParameterMetaPath;
					AddMapPathes(mapPaths, mapPath, SubParameterMetaPathes, subParameterMetaPath);
				}
			}
		}

		/// <summary>
		/// Wraps a sequence flow's condition as a boolean script parameter that reuses the flow's
		/// UId. CreatedInSchemaUId is set to the current schema, so GetIsDynamicParameter is true
		/// and a macro map is produced even without macros. The UId is also appended to the flow's
		/// ParameterPathes, with the list created on first use, so each call adds another entry.
		/// </summary>
		private ProcessSchemaParameter CreateExtraParameter(SequenceFlow sequenceFlow) {
			var extraProcessSchemaParameter = new ProcessSchemaParameter(Schema) {
				UId = sequenceFlow.UId,
				Name = sequenceFlow.Name,
				DataValueTypeUId = DataValueType.BooleanDataValueTypeUId,
				CreatedInSchemaUId = Schema.UId,
				SourceValue = {
					Value = sequenceFlow.ExpressionText,
					Source = ProcessSchemaParameterValueSource.Script
				}
			};
			if (sequenceFlow.ParameterPathes == null) {
				sequenceFlow.ParameterPathes = new LinkedList<string>();
			}
			sequenceFlow.ParameterPathes.AddLast(extraProcessSchemaParameter.UId.ToString());
			return extraProcessSchemaParameter;
		}

		/// <summary>
		/// Создает типизированную информацию об использованных в параметре скрипте макросах.
		/// </summary>
		/// <param name="createdInSchemaUId">Идентификатор схемы, в которой параметр был объявлен.</param>
		/// <returns>Информацию об использованных в параметре скрипте макросах.</returns>
		private Dictionary<string, string> GetParameterPathMacrosMap(Guid createdInSchemaUId, ProcessParameterInfo parameterInfo) {
			// Returns null when the value has no macros and the parameter is not declared in this
			// schema, or when a referenced parameter cannot be found; in the second case an error
			// may first be recorded on parameterInfo. Otherwise it maps each full target path (map
			// path plus any column meta path) to its macro text and registers the path for later
			// resolution. A dynamic parameter without macros gets an empty map.
			LinkedList<ProcessParameterMapInfo> parameterMapData = GetParameterMapData(parameterInfo.InitialValue);
			if (parameterMapData.Count == 0 && !GetIsDynamicParameter(createdInSchemaUId)) {
				return null;
			}
			var parameterMapInfos = new Dictionary<string, string>();
			foreach (var parameterMapInfo in parameterMapData) {
				if (FindSchemaParameter(parameterMapInfo) == null) {
					HandleNotFoundTargetParameter(parameterInfo, parameterMapInfo);
					return null;
				}

				string mapPath = parameterMapInfo.MapPath;
				string subParameterMetaPath = parameterMapInfo.SubParameterMetaPath;
				string fullTargetMapPath = StringUtilities.IsNotNullOrEmpty(subParameterMetaPath)
					? FlowSchemaGeneratorUtilities.GetProcessParameterPath(mapPath, subParameterMetaPath)
					: mapPath;
				parameterMapInfos[fullTargetMapPath] = parameterMapInfo.ParameterMacros;
				AddMapPathes(MapPathes, mapPath, SubParameterMetaPathes, subParameterMetaPath);
			}
			return parameterMapInfos;
		}

		/// <summary>
		/// Обработчик отсутствия обратной ссылки на параметр. 
		/// Если безопасный режим генерации отключен и проверка направления параметров включена,
		/// заполняет информацию об ошибке.
		/// </summary>
		private void HandleNotFoundTargetParameter(ProcessParameterInfo parameterInfo, ProcessParameterMapInfo parameterMapInfo) {
			// In safe mode, or with direction verification off, a missing target leaves no trace
			// and the caller just receives null. Otherwise a ParameterNotFound error is recorded,
			// with the element name added when the element resolves.
			if (!UseSafeGenerationMode && GlobalAppSettings.FeatureUseVerificationOfProcessParameterDirection) {
				var errorInfo = new ProcessParameterErrorInfo() {
					ErrorType = ProcessParameterInfoErrorType.ParameterNotFound,
					ErrorData = new Dictionary<string, string>() {
						["ParameterUId"] = parameterMapInfo.ParameterUId.ToString()
					}
				};
				IProcessElementMetaInfo schemaElement = FindProcessElementMetaInfo(parameterMapInfo.SchemaElementUId);
				if (schemaElement != null) {
					errorInfo.ErrorData["SchemaElementName"] = schemaElement.Name;
				}
				parameterInfo.ErrorInfo = errorInfo;
			}
		}

		/// <summary>
		/// There are three outcomes. With no macro map and the code analyzer feature on, the script
		/// is analyzed and the referenced parameters are added, but the parameter itself is not
		/// stored. A value that is exactly one macro becomes a Mapping to the target path. Anything
		/// else is stored as Script with its macro map, which is null when no map was built and the
		/// analyzer is off.
		/// </summary>
		private void FillProcessParameterInfo(Dictionary<string, ProcessParameterInfo> parameterInfos,
				Guid parameterUId, Guid createdInSchemaUId, ProcessParameterInfo parameterInfo,
				string keyPrefix = null) {
			var parameterPathMacrosMap = GetParameterPathMacrosMap(createdInSchemaUId, parameterInfo);
			if (parameterPathMacrosMap == null && GlobalAppSettings.FeatureUseCodeAnalyzer) {
				AnalyzeParameterScriptCode(parameterInfos, parameterInfo.InitialSource, parameterInfo.InitialValue);
				return;
			}
			string mapPath = parameterUId.ToString();
			mapPath = GetParameterMapPath(keyPrefix, mapPath);
			parameterInfos[mapPath] = parameterInfo;
			LinkedList<ProcessParameterMapInfo> parameterMapData = GetParameterMapData(parameterInfo.InitialValue);
			// Example: an InitialValue that, after trimming, equals its only macro text is
			// rewritten so that Value and InitialValue hold the macro's target map path.
			if (parameterPathMacrosMap != null
					&& GetIsProcessParameterBinding(parameterMapData, parameterInfo.InitialValue)) {
				// The binding check guarantees exactly one map entry when the value is a single
				// macro.
				KeyValuePair<string, string> parameterMapInfo = parameterPathMacrosMap.First();
				parameterInfo.Value = parameterMapInfo.Key;
				parameterInfo.Source = ProcessSchemaParameterValueSource.Mapping;
				parameterInfo.InitialValue = parameterMapInfo.Key;
				parameterInfo.InitialSource = ProcessSchemaParameterValueSource.Mapping;
				return;
			}
			parameterInfo.Source = ProcessSchemaParameterValueSource.Script;
			parameterInfo.ProcessParameterInfoPathes = parameterPathMacrosMap;
		}

		/// <summary>
		/// Only script values are analyzed; other sources return without effect.
		/// </summary>
		private void AnalyzeParameterScriptCode(Dictionary<string, ProcessParameterInfo> parameterInfos,
				ProcessSchemaParameterValueSource source, string value) {
			if (source != ProcessSchemaParameterValueSource.Script) {
				return; 
			}
			AnalyzeScriptCode(parameterInfos, value);
		}

		/// <summary>
		/// Empty or whitespace scripts are skipped. Otherwise the script is parsed, and each
		/// property access that the walker reports is turned into a parameter info.
		/// </summary>
		private void AnalyzeScriptCode(Dictionary<string, ProcessParameterInfo> parameterInfos, string value) {
			if (value.IsNullOrWhiteSpace()) {
				return;
			}
			var analyzer = new CSharpCodeAnalyzer(value);
			var walker = new PropertyAccessMethodWalker();
			analyzer.Analyze(walker);
			foreach (string match in walker.Matches) {
				AddParameterMapInfo(parameterInfos, match);
			}
		}

		/// <summary>
		/// Quotes are removed and the match is split on dots; the last segment is the parameter
		/// name. With exactly two segments, as in "A.B", element A's parameter B is keyed
		/// "AUId.BUId". Any other segment count looks the name up among the process's parameters.
		/// Unknown names are ignored, and a known key is overwritten with a fresh info.
		/// </summary>
		private void AddParameterMapInfo(Dictionary<string, ProcessParameterInfo> processParameters, string match) {
			var parameterInfoKeyPathSegments = match.Remove(new[] {'\"'}).Split('.');
			string processParameterName = parameterInfoKeyPathSegments.Last();
			ProcessSchemaParameter schemaParameter;
			string targetMapPath = string.Empty;
			if (parameterInfoKeyPathSegments.Length == 2) {
				var processElementName = parameterInfoKeyPathSegments[0];
				var processElement = FindParametrizedProcessSchemaElement(processElementName);
				if (processElement == null) {
					return;
				}
				schemaParameter = processElement.ForceGetParameters().FindByName(processParameterName);
				if (schemaParameter == null) {
					return;
				}
				targetMapPath = processElement.UId.ToString() + "." + schemaParameter.UId.ToString();
			} else {
				schemaParameter = Schema.ForceGetParameters().FindByName(processParameterName);
				if (schemaParameter == null) {
					return;
				}
				targetMapPath = schemaParameter.UId.ToString();
			}
			var parameterInfo = FlowSchemaGeneratorUtilities.CreateProcessParameterInfo(schemaParameter);
			processParameters[targetMapPath] = parameterInfo;
		}

		/// <summary>
		/// True when the parameter was declared in this process schema itself rather than inherited
		/// from elsewhere.
		/// </summary>
		private bool GetIsDynamicParameter(Guid createdInSchemaUId) {
			return createdInSchemaUId == Schema.UId;
		}

		/// <summary>
		/// Scans the cached elements by name before searching the schema by name, and caches the
		/// element that the schema search finds.
		/// </summary>
		private IProcessElementMetaInfo FindParametrizedProcessSchemaElement(string schemaElementName) {
			IProcessElementMetaInfo schemaElement;
			foreach (KeyValuePair<Guid, IProcessElementMetaInfo> valuePair in ParametrizedSchemaElements) {
				schemaElement = valuePair.Value;
				if (schemaElement.Name == schemaElementName) {
					return schemaElement;
				}
			}
			schemaElement = Schema.BaseElements.FindByName(schemaElementName) as IProcessElementMetaInfo;
			if (schemaElement != null) {
				ParametrizedSchemaElements.Add(schemaElement.UId, schemaElement);
			}
			return schemaElement;
		}

		/// <summary>
		/// Accepts only a constant-valued parameter named "ResultParameterMetaPath" whose value
		/// consists of one or two dot-separated Guids. "g1.g2" is returned unchanged, while
		/// "g1.g2.g3" or a non-Guid segment yields null.
		/// </summary>
		private string FindResultParameterMapPath(ProcessSchemaParameter schemaParameter) {
			ProcessSchemaParameterValue targetValue = schemaParameter.SourceValue;
			var targetParameterValue = targetValue.Value;
			if (targetValue.Source != ProcessSchemaParameterValueSource.ConstValue
					|| schemaParameter.Name != "ResultParameterMetaPath"
					|| StringUtilities.IsNullOrEmpty(targetParameterValue)) {
				return null;
			}
			string[] metaPathSegments = targetParameterValue.Split('.');
			if (metaPathSegments.Length > 2) {
				return null;
			}
			foreach (string metaPathSegment in metaPathSegments) {
				if (!Guid.TryParse(metaPathSegment, out Guid guid)) {
					return null;
				}
			}
			return targetParameterValue;
		}

		/// <summary>
		/// "FT" elements contribute their result parameter path. Multi-instance activities
		/// contribute their iteration counters, their input and output collection parameters, and
		/// the item properties of those collections.
		/// </summary>
		private void FillExtendedParameterMapPaths(HashSet<string> mapPaths,
				Dictionary<string, ProcessParameterInfo> parametersInfo, BaseProcessSchemaElement schemaFlowElement) {
			if (schemaFlowElement.BpmnElementName == "FT") {
				ProcessSchemaParameterCollection parameters = ((IProcessElementMetaInfo)schemaFlowElement)
					.ForceGetParameters();
				FillResultParameterMapPath(mapPaths, parametersInfo, parameters);
				return;
			}
			if (schemaFlowElement is ProcessSchemaActivity schemaActivity && schemaActivity.IsMultiInstanceModeEnabled) {
				FillMultiInstanceParameterMapPaths(mapPaths, schemaActivity, parametersInfo);
			}
		}

		/// <summary>
		/// Paths already generated in parametersInfo are skipped so that only missing targets get
		/// extended entries.
		/// </summary>
		private void FillResultParameterMapPath(HashSet<string> mapPaths,
				Dictionary<string, ProcessParameterInfo> parametersInfo, ProcessSchemaParameterCollection parameters) {
			foreach (ProcessSchemaParameter schemaParameter in parameters) {
				var resultParameterMetaPath = FindResultParameterMapPath(schemaParameter);
				if (resultParameterMetaPath != null && !parametersInfo.ContainsKey(resultParameterMetaPath)) {
					mapPaths.Add(resultParameterMetaPath);
				}
			}
		}

		private void FillMultiInstanceParameterMapPaths(HashSet<string> mapPaths, ProcessSchemaActivity schemaActivity,
				Dictionary<string, ProcessParameterInfo> parametersInfo) {
			var options = schemaActivity.MultiInstanceOptions;
			var schemaElementUId = schemaActivity.UId;
			AddMapPath(mapPaths, parametersInfo, options.CompletedIterationsCountParameterUId, schemaElementUId);
			AddMapPath(mapPaths, parametersInfo, options.TerminatedIterationsCountParameterUId, schemaElementUId);
			AddMapPath(mapPaths, parametersInfo, options.TotalIterationsCountParameterUId, schemaElementUId);
			AddMapPath(mapPaths, parametersInfo, options.InputCollectionParameterUId, schemaElementUId);
			AddMapPath(mapPaths, parametersInfo, options.OutputCollectionParameterUId, schemaElementUId);
			AddMapPaths(mapPaths, parametersInfo, schemaActivity, options.InputCollectionParameterUId);
			AddMapPaths(mapPaths, parametersInfo, schemaActivity, options.OutputCollectionParameterUId);
		}

		/// <summary>
		/// Добавляет информацию о ссылке на параметр схемы процесса <paramref name="mapPath"/>
		/// в коллекцию <paramref name="mapPaths"/>.
		/// </summary>
		/// <param name="mapPaths">Коллекция, в которую нужно добавить информацию о ссылке.</param>
		/// <param name="mapPath">Информации о ссылке на параметр схемы процесса.</param>
		protected static void AddMapPathes(HashSet<string> mapPaths, string mapPath) {
			AddMapPathes(mapPaths, mapPath, null, null);
		}

		/// <summary>
		/// Добавляет информацию о ссылке на параметр схемы процесса <paramref name="mapPath"/>
		/// и информацию о ссылке на свойство / колонку сущности 
		/// <paramref name="subParameterMetaPath"/> для объекта параметра в коллекцию <paramref name="mapPaths"/>.
		/// </summary>
		/// <param name="mapPaths">Коллекция, в которую нужно добавить информацию о ссылке.</param>
		/// <param name="mapPath">Информации о ссылке на параметр схемы процесса.</param>
		/// <param name="subParameterMetaPaths">Коллекция информации о ссылках на свойства / колонки сущности 
		/// по параметрам.</param>
		/// <param name="subParameterMetaPath">Информация о ссылке на свойство / колонку сущности.</param>
		protected static void AddMapPathes(HashSet<string> mapPaths, string mapPath,
				Dictionary<string, HashSet<string>> subParameterMetaPaths, string subParameterMetaPath) {
			// The map path is always added; the column meta path is recorded only when it is
			// non-empty and a dictionary is supplied. A repeated column for the same path is
			// absorbed by the set.
			mapPaths.Add(mapPath);
			if (StringUtilities.IsNullOrEmpty(subParameterMetaPath) || subParameterMetaPaths == null) {
				return;
			}
			if (subParameterMetaPaths.TryGetValue(mapPath, out HashSet<string> subParameterMetaPathes)) {
				subParameterMetaPathes.Add(subParameterMetaPath);
				return;
			}
			subParameterMetaPaths.Add(mapPath, new HashSet<string> { subParameterMetaPath });
		}

		/// <summary>
		/// The prefix is either empty or already ends with a dot, so plain concatenation yields
		/// "elementUId.parameterUId" or the bare UId.
		/// </summary>
		protected string GetParameterMapPath(string keyPrefix, string parameterUId) {
			return keyPrefix + parameterUId;
		}

		/// <summary>
		/// Turns a conditional flow's expression into a script parameter keyed by the flow UId with
		/// no element prefix. A missing referenced parameter (when recorded as an error) aborts
		/// with the flow name and "ConditionExpression". If no map is produced, as with an
		/// unrecorded missing target in safe mode, nothing is stored.
		/// </summary>
		protected void FillConditionallSequenceFlowExtraParameters(Dictionary<string, ProcessParameterInfo> parameterInfos,
				SequenceFlow sequenceFlow) {
			var extraProcessSchemaParameter = CreateExtraParameter(sequenceFlow);
			var parameterInfo = CreateProcessParameterInfo(extraProcessSchemaParameter);
			var createdInSchemaUId = extraProcessSchemaParameter.CreatedInSchemaUId;
			var parameterPathMacrosMap = GetParameterPathMacrosMap(createdInSchemaUId, parameterInfo);
			ProcessParameterErrorInfo errorInfo = parameterInfo.ErrorInfo;
			if (errorInfo != null) {
				throw new ProcessParameterValidateException(sequenceFlow.Name, "ConditionExpression",
					errorInfo.ToString());
			}
			if (parameterPathMacrosMap == null) {
				return;
			}
			var mapPath = extraProcessSchemaParameter.UId.ToString();
			parameterInfo.Source = ProcessSchemaParameterValueSource.Script;
			parameterInfo.ProcessParameterInfoPathes = parameterPathMacrosMap;
			parameterInfos[mapPath] = parameterInfo;
		}
		#endregion
		#endregion

		#region Methods: Internal

		/// <summary>
		/// Splits the meta path on dots, matches each segment with the shared property-name parser,
		/// and keeps the last Element, Parameter and EntityColumn items. An element UId takes
		/// precedence and is paired with the parameter item, which may be empty. A parameter item
		/// alone yields a process-level map info. With neither, the method fails. Any column item
		/// becomes SubParameterMetaPath.
		/// </summary>
		internal static bool TryGetParameterMapPath(string parameterMetaPath, out ProcessParameterMapInfo mapPathInfo) {
			var matchedData = new MatchedData();
			var parameterMetaPathes = parameterMetaPath.Split('.');
			Regex regex = GeneratorUtilities.GetRegexPropertyNameParser();
			foreach (string item in parameterMetaPathes) {
				Match propertyMatch = regex.Match(item);
				if (propertyMatch.Success) {
					FillMatchedData(matchedData, propertyMatch);
				}
			}
			if (StringUtilities.IsNotNullOrEmpty(matchedData.ElementProperty)) {
				mapPathInfo = new ProcessParameterMapInfo(matchedData.ElementProperty, matchedData.ParameterProperty);
			} else if (StringUtilities.IsNotNullOrEmpty(matchedData.ParameterProperty)) {
				mapPathInfo = new ProcessParameterMapInfo(matchedData.ParameterProperty);
			} else {
				mapPathInfo = null;
				return false;
			}
			mapPathInfo.SubParameterMetaPath = matchedData.SubParameterMetaPath;
			return true;
		}

		/// <summary>
		/// Создает отображаемую в генераторах информацию о параметре в текущей схеме процесса.
		/// </summary>
		/// <param name="schemaParameter">Схема параметра в текущей схеме процесса.</param>
		/// <returns>Отображаемую в генераторах информацию о параметре в текущей схеме процесса.</returns>
		internal static ProcessParameterInfo CreateProcessParameterInfo(ProcessSchemaParameter schemaParameter) {
			var schemaParameterValue = schemaParameter.SourceValue;
			var targetParameterValue = schemaParameterValue.Value;
			var value = new ProcessParameterInfo {
				Name = schemaParameter.Name,
				Source = schemaParameterValue.Source,
				Value = targetParameterValue,
				DataValueTypeUId = schemaParameter.DataValueTypeUId,
				MustReadFromParameterStore = schemaParameter.IsCopyValue,
				InitialValue = targetParameterValue,
				InitialSource = schemaParameterValue.Source,
			};
			return value;
		}

		/// <summary>
		/// Создает и заполняет значение типизированной информации об использованных в скрипте макросах.
		/// </summary>
		/// <returns>Значение типизированной информации об использованных в скрипте макросах.</returns>
		internal static LinkedList<ProcessParameterMapInfo> GetParameterMapData(string schemaParameterValue) {
			var parameterMapData = new LinkedList<ProcessParameterMapInfo>();
			var parameterMacrosData = new Dictionary<string, HashSet<string>>();
			foreach (Match match in GeneratorUtilities.GetRegexParameterMacros().Matches(schemaParameterValue)) {
				if (match.Groups.Count == 2) {
					schemaParameterValue = match.Groups[1].Value;
					if (TryGetParameterMapPath(schemaParameterValue, out ProcessParameterMapInfo mapPathInfo)) {
						mapPathInfo.ParameterMacros = match.Value;
						if (!parameterMacrosData.TryGetValue(mapPathInfo.MapPath, out var macroses)) {
							macroses = new HashSet<string>();
							parameterMacrosData[mapPathInfo.MapPath] = macroses;
						}
						if (macroses.Add(mapPathInfo.ParameterMacros)) {
							parameterMapData.AddLast(mapPathInfo);
						}
					}
				}
			}
			return parameterMapData;
		}

		/// <summary>
		/// Определяет, является ли параметр привязкой на другой параметр.
		/// </summary>
		/// <param name="parameterMapData">Информация о ссылках на другие параметры.</param>
		/// <param name="parameterValue">Значение параметра.</param>
		/// <returns>Параметр является привязкой на другой параметр.</returns>
		internal static bool GetIsProcessParameterBinding(LinkedList<ProcessParameterMapInfo> parameterMapData,
				string parameterValue) {
			// A binding needs exactly one distinct macro, and the trimmed value must be nothing
			// but that macro; "[macro] + 1" is therefore not a binding.
			if (parameterMapData.Count != 1) {
				return false;
			}
			string preparedParameterValue = parameterValue.Trim(_charsToTrim);
			ProcessParameterMapInfo mapInfo = parameterMapData.First.Value;
			return preparedParameterValue == mapInfo.ParameterMacros;
		}

		/// <summary>
		/// Order matters. Elements are cached in ParametrizedSchemaElements before their parameters
		/// are filled, so lookups hit the cache. Element parameters come before process parameters,
		/// and each pass resolves the MapPathes gathered so far. ExtraProcessParameters is merged
		/// only after all passes have filled it.
		/// </summary>
		internal virtual Dictionary<string, ProcessParameterInfo> GenerateProcessParameterMappings() {
			var parametersMapInfo = new Dictionary<string, ProcessParameterInfo>();
			ProcessSchemaParameterCollection schemaParameters;

			// проставление значений параметров во всех дочерних элементах
			foreach (BaseProcessSchemaElement schemaFlowElement in Schema.BaseElements) {

				if (!GetIsNotParameterizedElement(schemaFlowElement)) {
					IProcessElementMetaInfo schemaParametrizedElement = (IProcessElementMetaInfo)schemaFlowElement;
					ParametrizedSchemaElements[schemaFlowElement.UId] = schemaParametrizedElement;
					schemaParameters = schemaParametrizedElement.ForceGetParameters();
					FillProcessParameterMappings(parametersMapInfo, schemaParameters, schemaFlowElement.UId);
					// When this feature is on, the after-save script of user tasks is also
					// analyzed, so the parameters it reads get entries.
					if (GlobalAppSettings.FeatureAnalyzeAfterActivitySaveScriptCodeInProcessUserTasks) {
						if (schemaFlowElement is ProcessSchemaUserTask schemaUserTask) {
							AnalyzeScriptCode(parametersMapInfo, schemaUserTask.AfterActivitySaveScript);
						}
					}
				}
			}

			// проставление значений системных параметров и параметров процесса
			schemaParameters = Schema.ForceGetParameters();
			FillProcessParameterMappings(parametersMapInfo, schemaParameters, Guid.Empty);

			// проставление значений кастомных параметров
			parametersMapInfo.AddRange(ExtraProcessParameters);

			return parametersMapInfo;
		}

		/// <summary>
		/// Uses the already generated map only to skip paths that exist. It collects result and
		/// multi-instance paths into a fresh set and returns a separate dictionary whose new
		/// entries are all marked IsNotActual.
		/// </summary>
		internal Dictionary<string, ProcessParameterInfo> GenerateExtendedParametersInfo(
				Dictionary<string, ProcessParameterInfo> parametersInfo) {
			var extendedParameterInfo = new Dictionary<string, ProcessParameterInfo>();
			var mapPaths = new HashSet<string>();
			foreach (BaseProcessSchemaElement schemaFlowElement in Schema.BaseElements) {
				if (GetIsNotParameterizedElement(schemaFlowElement)) {
					continue;
				}
				FillExtendedParameterMapPaths(mapPaths, parametersInfo, schemaFlowElement);
			}
			FillProcessParameterMappings(extendedParameterInfo, mapPaths, 
				parameterInfo => parameterInfo.IsNotActual = true);
			return extendedParameterInfo;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Caches the lookup result even when the `as` cast yields null, so an element that is not
		/// an IProcessElementMetaInfo keeps returning null from the cache.
		/// </summary>
		public virtual IProcessElementMetaInfo GetParametrizedProcessSchemaElement(Guid schemaElementUId) {
			if (!ParametrizedSchemaElements.TryGetValue(schemaElementUId, out var schemaProcessItem)) {
				schemaProcessItem = Schema.BaseElements.GetByUId(schemaElementUId) as IProcessElementMetaInfo;
				ParametrizedSchemaElements.Add(schemaElementUId, schemaProcessItem);
			}
			return schemaProcessItem;
		}
		
		/// <summary>
		/// Returns a snapshot copy, so later caching does not change the list a caller holds.
		/// </summary>
		public IReadOnlyList<IProcessElementMetaInfo> GetParametrizedSchemaElements() {
			return ParametrizedSchemaElements.Values.ToList();
		}

		/// <summary>
		/// For an element parameter, itemName becomes "ElementName.ParameterName"; for a process
		/// parameter, it is just the parameter name. When the parameter is not found, the method
		/// returns false, and itemName may still hold the element name.
		/// </summary>
		public virtual bool TryGetProcessItemName(string parameterMapPath, out string itemName) {
			ProcessParameterMapInfo parameterMapInfo
				= FlowSchemaGeneratorUtilities.CreateProcessParameterMapInfo(parameterMapPath);
			Guid schemaElementUId = parameterMapInfo.SchemaElementUId;
			itemName = null;
			ProcessSchemaParameterCollection collection;
			if (schemaElementUId.IsNotEmpty()) {
				var schemaElement = GetParametrizedProcessSchemaElement(schemaElementUId);
				itemName = schemaElement.Name;
				collection = schemaElement.ForceGetParameters();
			} else {
				collection = Schema.ForceGetParameters();
			}
			ProcessSchemaParameter schemaParameter = collection.GetParametersWithNested()
				.FirstOrDefault(processSchemaParameter => 
					processSchemaParameter.UId == parameterMapInfo.ParameterUId);
			if (schemaParameter == null) {
				return false;
			}
			const char splitter = '.';
			itemName = StringUtilities.IsNullOrEmpty(itemName)
				? schemaParameter.Name
				: string.Join(splitter.ToString(), itemName, schemaParameter.Name);
			return true;
		}

		/// <summary>
		/// An empty element UId searches the process's parameters, otherwise the element's; both
		/// include nested parameters. Returns null when no parameter has the UId.
		/// </summary>
		public virtual ProcessSchemaParameter FindProcessSchemaParameter(ProcessParameterMapInfo parameterMapInfo) {
			ValidateUtilities.CheckArgumentNull(parameterMapInfo, "parameterMapInfo");
			Guid schemaElementUId = parameterMapInfo.SchemaElementUId;
			Guid parameterUId = parameterMapInfo.ParameterUId;
			var schemaParameterCollection = schemaElementUId.IsEmpty()
				? Schema.ForceGetParameters()
				: GetParametrizedProcessSchemaElement(schemaElementUId).ForceGetParameters();
			ProcessSchemaParameter processSchemaParameter = schemaParameterCollection.GetParametersWithNested()
				.Find(parameter => parameter.UId == parameterUId);
			return processSchemaParameter;
		}

		/// <summary>
		/// The not-found exception carries the same path form that keys use, with an
		/// element-qualified path when an element UId is present.
		/// </summary>
		public ProcessSchemaParameter GetProcessSchemaParameter(ProcessParameterMapInfo parameterMapInfo) {
			ProcessSchemaParameter schemaParameter = FindProcessSchemaParameter(parameterMapInfo);
			if (schemaParameter != null) {
				return schemaParameter;
			}
			Guid schemaElementUId = parameterMapInfo.SchemaElementUId;
			string itemKey = schemaElementUId.IsNotEmpty()
				? FlowSchemaGeneratorUtilities.GetProcessParameterPath(schemaElementUId, parameterMapInfo.ParameterUId)
				: FlowSchemaGeneratorUtilities.GetProcessParameterPath(parameterMapInfo.ParameterUId);
			throw new ItemNotFoundException(
				new LocalizableString("DorraVex.Core", "MetaItemCollection.Exception.ItemNotFoundBy.UId"),
				itemKey);
		}

		public ProcessSchemaParameter GetProcessSchemaParameter(string parameterMapPath) {
			ProcessParameterMapInfo parameterMapInfo
				= FlowSchemaGeneratorUtilities.CreateProcessParameterMapInfo(parameterMapPath);
			return GetProcessSchemaParameter(parameterMapInfo);
		}

		#endregion

		#region Properties: Private
		/// <summary>
		/// Safe mode is in effect only when the global feature flag is on and the field is true.
		/// With the flag off, lookup errors always throw, even outside TryGenerate.
		/// </summary>
		private bool UseSafeGenerationMode {
			get => GlobalAppSettings.FeatureUseSafeProcessSourceGeneration && _useSafeGenerationMode;
			set => _useSafeGenerationMode = value;
		}
		#endregion

		#region Properties: Public

		/// <summary>
		/// The zero-width space is listed in _charsToTrim so that invisible padding around macro
		/// values does not break comparisons.
		/// </summary>
		public static char ZeroWidthSpaceCharacter {
			get { return '\u200B'; }
		}

		public IReadOnlyList<ExpressionConverter> ExpressionConvertors {
			get { return BaseExpressionConvertors; }
		}

		#endregion

		#region Properties: Protected

		protected T Schema {
			get;
			set;
		}

		#endregion

		/// <summary>
		/// Generates FlowSchemas from BusinessProcsess.
		/// </summary>
		public abstract FlowSchema Generate();

		/// <summary>
		/// Генерирует Flow-cхему(FlowSchema) процесса.
		/// </summary>
		/// <returns><c>true</c>, если схема потока бизнес-процесса сгенерирована успешно.</returns>
		/// <param name="generatorResult">Информация о сгенерированных данных
		/// <seealso cref="FlowSchemaGeneratorResult"/>.</param>
		public bool TryGenerate(out FlowSchemaGeneratorResult generatorResult) {
			generatorResult = new FlowSchemaGeneratorResult();
			var processValidationResult = new ProcessValidationResult {
				Results = new LinkedList<IProcessValidationResult>(),
			};
			generatorResult.ProcessValidationResult = processValidationResult;
			try {
				// Safe mode is switched off so that unresolved schemas, columns and parameters
				// throw instead of being logged and skipped.
				UseSafeGenerationMode = false;
				generatorResult.FlowSchema = Generate();
				return true;
			} catch (ProcessParameterValidateException exc) {
				processValidationResult.Message = exc.Message;
			} catch (Exception exception) {
				processValidationResult.Message = string.Format(
					new LocalizableString("DorraVex.Core", "FlowSchemaGenerator.Exception.UnhandledError"),
					exception.Message
				);
				Log.Error(processValidationResult.Message, exception);
			} finally {
				// Restored in finally, so a failed or successful run leaves later calls in safe
				// mode.
				UseSafeGenerationMode = true;
			}
			// MessageType is set only on failure; a successful result keeps the validation result
			// with an empty list.
			processValidationResult.MessageType = MessageType.Error;
			return false;
		}

		public bool TryGetResultParameterValueType(Guid schemaElementUId, out Type type) {
			// Elements that are missing or are not IProcessElementMetaInfo report false with a
			// null type.
			if (Schema.BaseElements.FindByUId(schemaElementUId) is IProcessElementMetaInfo schemaElement) {
				return FlowSchemaGeneratorUtilities.TryGetResultParameterValueType(schemaElement, this, out type);
			}
			type = null;
			return false;
		}
	}
}
