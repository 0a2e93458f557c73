using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using DorraVex.Common;
using DorraVex.Core.Configuration;
using DorraVex.Core.DB;
using DorraVex.Core.DcmProcess;
using DorraVex.Core.Entities;
using DorraVex.Core.Process;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using LocalizableString = DorraVex.Common.LocalizableString;

namespace DorraVex.Core
{
	#region Class: GeneratorUtilities

	/// <summary>
	/// Provides a set of methods for code generation.
	/// </summary>
	public static class GeneratorUtilities
	{

		#region Constants: Private

		/// <summary>
		/// Braces and dashes are optional, so both a braced GUID and 32 bare hex digits match.
		/// </summary>
		private static readonly Regex _regexGuid = new Regex(@"\{{0,1}[0-9a-fA-F]{8}-?(?:[0-9a-fA-F]{4}-?){3}[0-9a-fA-F]{12}\}{0,1}");

		/// <summary>
		/// Russian date format.
		/// </summary>
		private const string FormatDateRus = "dd.MM.yyyy";

		/// <summary>
		/// English date format.
		/// </summary>
		private const string FormatDateEnu = "M/d/yyyy";

		/// <summary>
		/// Time format.
		/// </summary>
		private const string FormatTime = "H:mm";

		/// <summary>
		/// Time format with AM/PM designator.
		/// </summary>
		private const string FormatTimeAmPm = "h:mm tt";

		/// <summary>
		/// Russian date and time format.
		/// </summary>
		private const string FormatDateTimeRus = "dd.MM.yyyy H:mm";

		/// <summary>
		/// English date and time format.
		/// </summary>
		private const string FormatDateTimeEnu = "M/d/yyyy H:mm";

		/// <summary>
		/// English date and time format with AM/PM designator.
		/// </summary>
		private const string FormatDateTimeEnuAmPm = "M/d/yyyy h:mm tt";

		/// <summary>
		/// Metamachine symbol in configuration files.
		/// </summary>
		private static readonly Regex _regexSamplingColumnValueMacros = new Regex(@"\[#SamplingColumnValue\.(.+?)#]");

		/// <summary>
		/// Digits removed from primitive type aliases.
		/// </summary>
		private static readonly Regex _typeAliasUnnecessaryChars = new Regex(@"\d");

		/// <summary>
		/// Metamachine symbol in parameters.
		/// </summary>
		private static readonly Regex _regexParameterMacros = new Regex(@"\[#(.+?)#]");

		/// <summary>
		/// Constant string in code.
		/// </summary>
		private static readonly Regex _regexConstString = new Regex("(@*\".*?[^\\\\]\")");

		/// <summary>
		/// Division operation in code.
		/// </summary>
		private static readonly Regex _regexDivider = new Regex("(/\\s*?(?<exp>\\(.+?\\)))|(/\\s*?(?<const>\\d+(\\.\\d+){0,1}]*))");

		/// <summary>
		/// Metamachine symbol in parameters.
		/// </summary>
		private static readonly Regex _regexLookupValueMacros = new Regex("\\[#Lookup\\.(.+?)\\.(.+?)#]");

		/// <summary>
		/// Metamachine symbol in parameters.
		/// </summary>
		private static readonly Regex _regexSysVariableMacros = new Regex(@"\[#SysVariable\.(.+?)#]");

		/// <summary>
		/// Metamachine symbol in parameters.
		/// </summary>
		private static readonly Regex _regexSysSettingsMacros = new Regex(@"\[#SysSettings\.([\w-]+)(?:<(\w+)>)?#]");

		/// <summary>
		/// Metamachine symbol in parameters.
		/// </summary>
		private static readonly Regex _regexDateTimeValueMacros = new Regex("\\[#DateTimeValue\\.(.+?)#]");

		/// <summary>
		/// Metamachine symbol in parameters.
		/// </summary>
		private static readonly Regex _regexDateValueMacros = new Regex("\\[#DateValue\\.(\\S+?)#]");

		/// <summary>
		/// Metamachine symbol in parameters.
		/// </summary>
		private static readonly Regex _regexBooleanMacros = new Regex("\\[#BooleanValue\\.(\\S+?)#]");

		/// <summary>
		/// The optional AM or PM suffix may follow the time with whitespace, so "[#TimeValue.9:30
		/// PM#]" is captured as "9:30 PM".
		/// </summary>
		private const string TimeValueMacros = "\\[#TimeValue\\.(\\S+?(?:\\s*?(?:AM|PM))?)#]";

		/// <summary>
		/// Metamachine symbol in parameters.
		/// </summary>
		private static readonly Regex _regexTimeValueMacros = new Regex(TimeValueMacros);

		/// <summary>
		/// Metamachine symbol in parameters.
		/// </summary>
		private static readonly Regex _regexTimeValueMacrosOnly = new Regex(@"^\s*?" + TimeValueMacros + @"\s*?$");

		/// <summary>
		/// Metamachine symbol in parameters.
		/// </summary>
		private static readonly Regex _regexCurrentTimeSysVariableMacros = new Regex(@"\[#SysVariable\.CurrentTime#]");

		/// <summary>
		/// Property name in parameterized macros.
		/// </summary>
		private static readonly Regex _regexPropertyNameParser = new Regex("\\[(?<PropertyName>[\\w]+):(?<Item>[^\\:]+)?]$");

		/// <summary>
		/// Metamachine symbol in parameters.
		/// </summary>
		private static readonly Regex _regexEntityColumnValueMacros = new Regex(@"\[#ColumnValue\.(?<EntitySchemaUId>" + _regexGuid + @")\.(?<EntitySchemaColumnMetaPath>.+?)#]");

		/// <summary>
		/// Function that generates the code of a compressed byte array for the source string.
		/// </summary>
		public static Func<string, string> GetByteArrayStringForCodeGeneration { get; internal set; } =
			GetByteArrayStringForCodeGenerationImpl;

		/// <summary>
		/// The method must search the group successfully and return it as a result
		/// </summary>
		/// <param name="match">The match with is the group</param>
		/// <param name="groupNames">Possible group names</param>
		/// <param name="group">Group</param>
		/// <returns>Success of search</returns>
		private static bool TryGetSuccessfulMatchedGroup(Match match, IEnumerable<string> groupNames, out Group group)
		{
			foreach (string name in groupNames)
			{
				group = match.Groups[name];
				if (group.Success) return true;
			}
			group = null;
			return false;
		}

		/// <summary>
		/// Wraps each divisor, either a parenthesised expression or a numeric constant after "/",
		/// in a decimal cast, then marks fractional literals with "m". The input must hold no
		/// string literals, since ConvertToCodeConstString hands over only the text between them.
		/// </summary>
		private static string ConvertToDecimalsInCode(string code)
		{
			var result = new StringBuilder(code);
			string[] groups = { "const", "exp" };
			int offset = 0;
			foreach (Match match in _regexDivider.Matches(code))
			{
				//Важен порядок!
				if (!TryGetSuccessfulMatchedGroup(match, groups, out Group group)) continue;
				string value = group.Value;
				// Each earlier insertion makes the text longer, so the match index from the
				// original string is shifted by the running offset. For example, wrapping "2" as
				// "((decimal)2)" adds 11 characters, and every later position moves by 11.
				int position = offset + group.Index;
				result.Remove(position, value.Length);
				string valueDivider = "((decimal)" + value + ")";
				result.Insert(position, valueDivider);
				offset += valueDivider.Length - value.Length;
			}
			// Turns the fractional part of a literal into a decimal literal, so "1.5" becomes
			// "1.5m". Integer literals keep their type, and the division operands above are cast
			// to decimal, which keeps integer division from truncating.
			return Regex.Replace(result.ToString(), @"(\d\.\d+)", "$1m");
		}

		private static string GetSysSettingsValueTypeName(UserConnection userConnection, string sysSettingsCode)
		{
			string valueTypeName;

			// The feature flag chooses between the settings engine and a direct distinct query on
			// the SysSettings table. Both paths end at the same empty check below.
			if (GlobalAppSettings.FeatureUseSysSettingsEngine)
			{
				valueTypeName = SysSettings.Fetch(userConnection, sysSettingsCode)?.ValueTypeName;
			}
			else
			{
				var sysSettingsValueTypeNameSelect = (Select)new Select(userConnection)
					.Distinct()
						.Column("ValueTypeName")
					.From("SysSettings")
					.Where("Code").IsEqual(new QueryParameter("Code", sysSettingsCode));

				using (DBExecutor dbExecutor = userConnection.EnsureDBConnection())
				{
					valueTypeName = sysSettingsValueTypeNameSelect.ExecuteScalar<string>(dbExecutor);
				}
			}

			if (string.IsNullOrEmpty(valueTypeName))
			{
				throw new ItemNotFoundException(string.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.Settings.ByCodeNotFound"), sysSettingsCode));
			}

			// Maps the stored type name to the CLR type's short name, which is then used as a cast
			// in the generated code.
			return userConnection.DataValueTypeManager.GetInstanceByName(valueTypeName).ValueType.Name;
		}
		
		private static string GetCodeConvertionTemplateSysSettings(string valueTypeName, string sysSettingsCode)
		{
			return "((" + valueTypeName + ")" + "SysSettings.GetValue(UserConnection, \"" + sysSettingsCode + "\"))";
		}

		private static string ConvertToCodeDateTime(DateTime valueDateTime, string format = FormatDateTimeRus)
		{
			// The invariant culture together with ParseExact and the same format string gives a
			// round trip. For example, 5 March 2021 14:07 becomes "05.03.2021 14:07" parsed with
			// "dd.MM.yyyy H:mm".
			string str = valueDateTime.ToString(format, CultureInfo.InvariantCulture);
			return "DateTime.ParseExact(\"" + str + "\", \"" + format + "\", CultureInfo.InvariantCulture)";
		}

		private static string ConvertToCodeDateTime(string value)
		{
			// A plain integer is treated as a tick count and becomes new DateTime(ticks).
			if (long.TryParse(value, out _))
			{
				return "new DateTime(" + value + ")";
			}
			// A space means the value carries a time. Formats are tried in order, and formats[0]
			// decides how the parsed value is emitted again, so the output always uses the Russian
			// layout.
			var formats = value.Contains(' ') ? new[] {
				FormatDateTimeRus, FormatDateTimeEnu, FormatDateTimeEnuAmPm
			} : new[] { FormatDateRus, FormatDateEnu };
			DateTime valueDateTime;
			try
			{
				valueDateTime = DateTime.ParseExact(value, formats, CultureInfo.InvariantCulture, DateTimeStyles.None);
			}
			catch
			{
				// When no known format fits, the text is left to parse at runtime with
				// Convert.ToDateTime, which uses the runtime culture.
				return "Convert.ToDateTime(\"" + value + "\")";
			}
			return ConvertToCodeDateTime(valueDateTime, formats[0]);
		}

		private static void ConvertToCodeCurrentTimeSysVariableMacrosOnly(StringBuilder sb)
		{
			// Matches are collected from a snapshot of the builder. Replace then rewrites every
			// occurrence of the same text, so a repeated match finds nothing left to replace and
			// does no harm.
			MatchCollection sysVariableValueMacrosMatches = _regexCurrentTimeSysVariableMacros.Matches(sb.ToString());
			foreach (Match sysVariableValueMacrosMatch in sysVariableValueMacrosMatches)
			{
				// The pattern has no capture group, so Groups.Count is always 1 and this check
				// never skips a match.
				if (sysVariableValueMacrosMatch.Groups.Count == 2)
				{
					continue;
				}
				const string dateTimeNow = "CurrentTime";
				// Builds today's date plus the CurrentTime system value, read as a TimeSpan,
				// giving a DateTime for the current time of day. The ticks start from a zero
				// DateTime so the sum carries no offset.
				string codeSpecialCurrentTime = string.Concat("new DateTime((long)0).AddTicks(",
					$"{nameof(DateTime)}.Now.Date.Ticks + ((", typeof(TimeSpan).Name, ")",
					"UserConnection.SystemValueManager.GetValue(UserConnection, \"", dateTimeNow, "\")).Ticks)");
				sb.Replace(sysVariableValueMacrosMatch.Value, codeSpecialCurrentTime);
			}
		}

		private static string GetByteArrayStringForCodeGenerationImpl(string source)
		{
			byte[] data = CompressionUtilities.Zip(Encoding.UTF8.GetBytes(source ?? string.Empty));
			return "new byte[] { " + CollectionUtilities.GetItemsString(data, ",") + " }";
		}

		internal static string GetRecordIdSchemaParameterMapPath(IParametrizedProcessSchemaElement parametrizedElement) {
			ProcessSchemaParameter processSchemaParameter = parametrizedElement.ForceGetParameters().GetByName("RecordId");
			return FlowSchemaGeneratorUtilities.GetProcessParameterPath(processSchemaParameter.UId, parametrizedElement.UId);
		}

		internal static void ConvertToCodePropertyValueMacros(StringBuilder code,
				Action<StringBuilder, string, string> action) {
			foreach (Match match in GetRegexParameterMacros().Matches(code.ToString())) {
				if (match.Groups.Count != 2) {
					continue;
				}
				string macrosValue = match.Groups[1].Value;
				foreach (Match nameMatch in GetRegexPropertyNameParser().Matches(macrosValue)) {
					// A parameter macro ending in "[PropertyValue:Name]" is handed to the callback
					// along with its full matched text. Other property names are skipped.
					if (nameMatch.Groups.Count != 3 || nameMatch.Groups["PropertyName"].Value != "PropertyValue") {
						continue;
					}
					string propertyValueName = nameMatch.Groups["Item"].Value;
					action(code, propertyValueName, match.Value);
				}
			}
		}

		internal static EntitySchema FindEntitySchemaByUIdOrName(Guid packageUId, Guid schemaUId, string schemaName,
				DorraVex.Core.UserConnection userConnection) {
			EntitySchemaManager schemaManager = userConnection.EntitySchemaManager;
			// An empty UId makes the schema name the key. An unknown name returns null rather than
			// throwing.
			if (schemaUId.IsEmpty()) {
				ISchemaManagerItem<EntitySchema> item = schemaManager.FindItemByName(schemaName);
				if (item == null) {
					return null;
				}
				schemaUId = item.UId;
			}
			return schemaManager.FindInstanceFromMetaDataByPackageUId(schemaUId, packageUId, userConnection);
		}

		internal static string ToCSharpStringLiteral(this string source) {
			// Null, empty and whitespace-only strings all give an empty literal "", so whitespace
			// content is lost. Other strings are escaped by Roslyn.
			if (!source.IsNullOrWhiteSpace()) {
				return SyntaxFactory.LiteralExpression(SyntaxKind.StringLiteralExpression,
					SyntaxFactory.Literal(source)).ToFullString();
			} else {
				return "\"\"";
			}
		}

		internal static string ToSafeSchemaClassName(this string source) {
			// A leading character that is not a letter or underscore is replaced rather than
			// prefixed, so "1Abc" becomes "_Abc". Each other invalid character becomes "_".
			return Regex.Replace(source, @"^[^A-Za-z_]|[^A-Za-z0-9_]", "_");
		}

		/// <summary>
		/// Получить инстанс <see cref="Regex"/> выражения, который парсит имя свойства в параметризованном макросе
		/// </summary>
		public static Regex GetRegexPropertyNameParser() => _regexPropertyNameParser;

		/// <summary>
		/// Получить инстанс <see cref="Regex"/> выражения, которое является макросом параметра
		/// </summary>
		public static Regex GetRegexParameterMacros() => _regexParameterMacros;

		/// <summary>
		/// Получить инстанс <see cref="Regex"/> выражения, которое является константной строкой
		/// </summary>
		public static Regex GetRegexConstString() => _regexConstString;

		/// <summary>
		/// Получить инстанс <see cref="Regex"/> выражения, которое является макросом значения справочника
		/// </summary>
		public static Regex GetRegexLookupValueMacros() => _regexLookupValueMacros;

		/// <summary>
		/// Получить инстанс <see cref="Regex"/> выражения, которое является системной переменной
		/// </summary>
		public static Regex GetRegexSysVariableMacros() => _regexSysVariableMacros;

		/// <summary>
		/// Получить инстанс <see cref="Regex"/> выражения, которое является системной настройкой
		/// </summary>
		public static Regex GetRegexSysSettingsMacros() => _regexSysSettingsMacros;

		/// <summary>
		/// Получить инстанс <see cref="Regex"/> выражения, которое содержит специальное значение для типов <see cref="DateTime"/>.
		/// </summary>
		public static Regex GetRegexDateValueMacros() => _regexDateValueMacros;

		/// <summary>
		/// Получить инстанс <see cref="Regex"/> выражения, которое содержит специальное значение для типов <see cref="TimeSpan"/>.
		/// </summary>
		public static Regex GetRegexTimeValueMacros() => _regexTimeValueMacros;

		/// <summary>
		/// Получить инстанс <see cref="Regex"/> выражения, которое является значением времени
		/// </summary>
		[Obsolete("7.15.1 | Method is not in use and will be removed in upcoming releases")]
		public static Regex GetRegexTimeValueMacrosOnly() => _regexTimeValueMacrosOnly;

		/// <summary>
		/// Получить инстанс <see cref="Regex"/> выражения, которое содержит специальное значение для типов <see cref="DateTime"/> с учётом времени.
		/// </summary>
		public static Regex GetRegexDateTimeValueMacros() => _regexDateTimeValueMacros;

		/// <summary>
		/// Возвращает путь для заполнения параметра RecordId стартового сигнала процесса.
		/// </summary>
		/// <param name="dcmSchema">Схема процесса.</param>
		/// <returns>Путь для заполнения параметра RecordId стартового сигнала процесса.</returns>
		public static string GetStartSignalRecordIdMapPath(DcmSchema dcmSchema) {
			return GetRecordIdSchemaParameterMapPath(dcmSchema.StartSignal);
		}

		/// <summary>
		/// Наоборот от слова Code. "Некодирует" нам строку, чтобы она была корректного формата. 
		/// </summary>
		/// <param name="value">Строка, которая содержит запись.</param>
		/// <returns>Запись в корректном для кода формате</returns>
		public static string ToCodeValue(string value) {
			// A verbatim literal with doubled quotes, so a"b becomes @"a""b". Null gives an empty
			// string, not a literal.
			return value == null ? string.Empty : $"@\"{value.Replace("\"", "\"\"")}\"";
		}


		/// <summary>
		/// Generation inner value.
		/// </summary>
		/// <param name="value">Value to generate.</param>
		/// <param name="generateExtendedTypeValue">Parameter generator.</param>
		/// <returns>Sting to <paramref name="value"/>.</returns>
		public static string GenerateValue(object value, OnGenerateExtendedTypeValue generateExtendedTypeValue) {
			return GenerateValue(value, generateExtendedTypeValue, 0);
		}

		/// <summary>
		/// Generation inner value of the given type.
		/// </summary>
		/// <param name="value">Value to generate.</param>
		/// <param name="generateExtendedTypeValue">Parameter generator.</param>
		/// <param name="valueType">Type of the value.</param>
		/// <returns>String to <paramref name="value"/>.</returns>
		public static string GenerateValue(object value, OnGenerateExtendedTypeValue generateExtendedTypeValue, Type valueType) {
			return GenerateValue(value, generateExtendedTypeValue, valueType, 0);
		}

		public static string GenerateValue(object value, OnGenerateExtendedTypeValue generateExtendedTypeValue, Type valueType, int tabCount)
		{
			// The order matters. Null is checked first, then the extended generator may claim any
			// value, and when it returns null the built-in type rules run.
			if (value == null)
			{
				return "null";
			}
			if (generateExtendedTypeValue != null)
			{
				string extendedValue = generateExtendedTypeValue(value);
				if (extendedValue != null)
				{
					return extendedValue;
				}
			}
			if (valueType == typeof(bool))
			{

				// A string is parsed with bool.Parse, which throws on anything other than true or
				// false, ignoring case.
				if (value is string ? bool.Parse(value.ToString()) : (bool) value)
				{
					return "true";
				}
				else
				{
					return "false";
				}
			}
			if (valueType == typeof(double))
			{
				// The suffix follows the value's text under the invariant culture, so the decimal
				// separator is always a dot.
				return Convert.ToString(value, CultureInfo.InvariantCulture) + "d";
			}
			if (valueType == typeof(decimal))
			{
				return Convert.ToString(value, CultureInfo.InvariantCulture) + "m";
			}
			if (valueType == typeof(float))
			{
				return Convert.ToString(value, CultureInfo.InvariantCulture) + "f";
			}
			if (valueType == typeof(LocalizableString))
			{
				// LocalizableString yields null, so callers are expected to produce such values
				// through the extended generator.
				return null;
			}
			if (valueType == typeof(string))
			{
				return "@\"" + value.ToString().Replace("\"", "\"\"") + "\"";
			}
			if (valueType.IsEnum)
			{
				return valueType.Name + "." + value;
			}
			if (valueType == typeof(Guid))
			{
				string guidStr = value.ToString();
				// An empty GUID is emitted as Guid.Empty rather than as a literal.
				if (!guidStr.Equals(Guid.Empty.ToString()))
				{
					return "new Guid(\"" + guidStr + "\")";
				}
				else
				{
					return "Guid.Empty";
				}
			}
			if (valueType == typeof(Color))
			{
				return string.Format("System.Drawing.Color.FromArgb({0})", ((Color)value).ToArgb());
			}
			// Type objects are RuntimeType instances, so a Type value is emitted as
			// typeof(FullName-like ToString).
			if (string.CompareOrdinal(valueType.Name, "RuntimeType") == 0)
			{
				return "typeof(" + value + ")";
			}
			if (valueType == typeof(DateTime)) {
				return ConvertToCodeDateTime((DateTime)value, FormatDateTimeRus);
			}

			if (valueType == typeof(EntitySchemaColumnDef)) {
				EntitySchemaColumnDef columnDef = value as EntitySchemaColumnDef;
				if (columnDef == null) {
					// The trailing semicolon makes this output unlike the initializer form below.
					return @"new EntitySchemaColumnDef();";
				}
				var strBuilder = new StringBuilder("new EntitySchemaColumnDef() {");
				strBuilder.AppendFormat("\n\t\t\t\tSource = EntitySchemaColumnDefSource.{0},", columnDef.Source.ToString());
				strBuilder.Append("\n\t\t\t\tValueSource = ");
				if (!columnDef.IsSystemValue) {
					strBuilder.AppendFormat(@"@""{0}""", columnDef.ValueSource);
				} else {
					strBuilder.AppendFormat(@"SystemValueManager.GetInstanceByName(@""{0}"")", columnDef.SystemValue.Name);
				}
				strBuilder.Append("\n\t\t\t}");
				return strBuilder.ToString();
			}

			if (valueType == typeof(ProcessSchemaParameterValue)) {
				ProcessSchemaParameterValue parameterValue = value as ProcessSchemaParameterValue;
				var strBuilder = new StringBuilder();
				// The closing brace goes at the caller's indent and the members one tab deeper.
				// For example, tabCount 2 puts members at 3 tabs.
				var tabCountValue = tabCount;
				strBuilder.Append("new ProcessSchemaParameterValue() {");
				tabCountValue++;
				strBuilder.Append("\n");
				for (int i = 0; i < tabCountValue; i++) {
					strBuilder.Append("\t");
				}
				strBuilder.AppendFormat("Source = ProcessSchemaParameterValueSource.{0},", parameterValue.Source.ToString());
				strBuilder.Append("\n");
				var type = parameterValue.DataValueType;
				// For text, localizable and mapping types, Value is left out of the initializer.
				if (!(type is TextDataValueType || type is LocalizableStringDataValueType ||
						type is EntityColumnMappingCollectionDataValueType ||
						type is LocalizableParameterValuesListDataValueType)) {
					for (int i = 0; i < tabCountValue; i++) {
						strBuilder.Append("\t");
					}
					strBuilder.AppendFormat("Value = {0},", GenerateValue(parameterValue.Value));
					strBuilder.Append("\n");
				}
				for (int i = 0; i < tabCountValue; i++) {
					strBuilder.Append("\t");
				}
				strBuilder.AppendFormat("MetaPath = {0},", GenerateValue(parameterValue.MetaPath));
				
				if (!parameterValue.ModifiedInSchemaUId.Equals(Guid.Empty)) {
					strBuilder.Append("\n");
					for (int i = 0; i < tabCountValue; i++) {
						strBuilder.Append("\t");
					}
					strBuilder.AppendFormat("ModifiedInSchemaUId = {0},", GenerateValue(parameterValue.ModifiedInSchemaUId));
				}
				
				tabCountValue--;
				strBuilder.Append("\n");
				for (int i = 0; i < tabCountValue; i++) {
					strBuilder.Append("\t");
				}
				strBuilder.Append("}");
				return strBuilder.ToString();
			}

			// Any unhandled type falls back to ToString, so ints and the like come out as bare
			// literals.
			return value.ToString();
		}

		/// <summary>
		/// Generation inner value.
		/// </summary>
		/// <param name="value">Value to generate.</param>
		/// <param name="generateExtendedTypeValue">Parameter generator.</param>
		/// <param name="tabCount">Tab count.</param>
		/// <returns>String to <paramref name="value"/></returns>
		public static string GenerateValue(object value, OnGenerateExtendedTypeValue generateExtendedTypeValue, int tabCount) {
			if (value == null) {
				return "null";
			}
			Type valueType = value.GetType();
			return GenerateValue(value, generateExtendedTypeValue, valueType, tabCount);
		}

		/// <summary>
		/// Generation inner value.
		/// </summary>
		/// <param name="value">Value to generate.</param>
		/// <returns>Sting to <paramref name="value"/>.</returns>
		public static string GenerateValue(object value) {
			return GenerateValue(value, null);
		}

		/// <summary>
		/// Generation inner value.
		/// </summary>
		/// <param name="metaItem">Object instance for generating.</param>
		/// <param name="propertyInfo">Generation property.</param>
		/// <param name="generateExtendedTypeValue">Parameter generator.</param>
		/// <param name="tabCount">Tab count.</param>
		/// <returns>String to <paramref name="metaItem"/></returns>
		public static string GeneratePropertyValue(object metaItem, PropertyInfo propertyInfo,
			OnGenerateExtendedTypeValue generateExtendedTypeValue, int tabCount)
		{
			object propertyValue = propertyInfo.ForceGetValue(metaItem);
			var metaTypeProperty = Attribute.GetCustomAttribute(propertyInfo, typeof(MetaTypePropertyAttribute)) as MetaTypePropertyAttribute;
			// A property without the meta attribute, or one equal to its declared default,
			// produces an empty string, which GenerateProperties reads as "skip".
			if (metaTypeProperty == null || Equals(propertyValue, metaTypeProperty.DefValue))
			{
				return string.Empty;
			}
			return GenerateValue(propertyValue, generateExtendedTypeValue, tabCount);
		}

		/// <summary>
		/// Generation inner value.
		/// </summary>
		/// <param name="metaItem">Object instance for generating.</param>
		/// <param name="propertyInfo">Generation property.</param>
		/// <param name="tabCount">Tab count.</param>
		/// <returns>String to <paramref name="metaItem"/></returns>
		public static string GeneratePropertyValue(object metaItem, PropertyInfo propertyInfo, int tabCount) {
			return GeneratePropertyValue(metaItem, propertyInfo, null, tabCount);
		}

		/// <summary>
		/// Generation inner value.
		/// </summary>
		/// <param name="metaItem">Object instance for generating.</param>
		/// <param name="propertyInfo">Generation property.</param>
		/// <returns>String to <paramref name="metaItem"/></returns>
		public static string GeneratePropertyValue(object metaItem, PropertyInfo propertyInfo) {
			return GeneratePropertyValue(metaItem, propertyInfo, null, 0);
		}

		/// <summary>
		/// Generates properties of object.
		/// </summary>
		/// <param name="metaItem">Object instance for generating.</param>
		/// <param name="tabCount">Tab count.</param>
		/// <param name="delimiter">Delimiter.</param>
		/// <param name="generateExtendedTypeValue">Parameter generator.</param>
		/// <param name="excludingPropertyNames">Collection of properties names to exclude in generation.</param>
		/// <returns>String of properties of <paramref name="metaItem"/>.</returns>
		public static string GenerateProperties(IMetaItem metaItem, int tabCount, string delimiter,
			OnGenerateExtendedTypeValue generateExtendedTypeValue, params string[] excludingPropertyNames) {
			var result = new StringBuilder();
			result = result.Append("UId = ");
			result = result.Append(GenerateValue(metaItem.UId));
			// Properties are sorted by name so the output is stable between runs. Read-only and
			// excluded properties are skipped.
			foreach (PropertyInfo property in metaItem.GetType().GetProperties().OrderBy(p => p.Name)) {
				if (excludingPropertyNames.Any(name => name == property.Name) || !property.CanWrite) {
					continue;
				}
				string propertyStr = GeneratePropertyValue(metaItem, property, generateExtendedTypeValue, tabCount);
				if (string.IsNullOrEmpty(propertyStr)) {
					continue;
				}
				result = result.AppendLine(delimiter);
				result = result.Append(string.Empty.PadLeft(tabCount, '\t'));
				result = result.Append(property.Name);
				result = result.Append(" = ");
				result = result.Append(propertyStr);
			}
			return result.ToString();
		}

		/// <summary>
		/// Generates properties of object.
		/// </summary>
		/// <param name="metaItem">Object instance for generating.</param>
		/// <param name="tabCount">Tab count.</param>
		/// <param name="generateExtendedTypeValue">Parameter generator.</param>
		/// <param name="excludingPropertyNames">Collection of properties names to exclude in generation.</param>
		/// <returns>String of properties of <paramref name="metaItem"/>.</returns>
		public static string GenerateProperties(IMetaItem metaItem, int tabCount, 
			OnGenerateExtendedTypeValue generateExtendedTypeValue, params string[] excludingPropertyNames) {
			return GenerateProperties(metaItem, tabCount, ",", generateExtendedTypeValue, excludingPropertyNames);
		}

		/// <summary>
		/// Generates properties of object.
		/// </summary>
		/// <param name="metaItem">Object instance for generating.</param>
		/// <param name="tabCount">Tab count.</param>
		/// <param name="delimiter">Delimiter.</param>
		/// <param name="excludingPropertyNames">Collection of properties names to exclude in generation.</param>
		/// <returns>String of properties of <paramref name="metaItem"/>.</returns>
		public static string GenerateProperties(IMetaItem metaItem, int tabCount, string delimiter,
			params string[] excludingPropertyNames)
		{
			return GenerateProperties(metaItem, tabCount, delimiter, null, excludingPropertyNames);
		}

		/// <summary>
		/// Generates properties of object.
		/// </summary>
		/// <param name="metaItem">Object instance for generating.</param>
		/// <param name="tabCount">Tab count.</param>
		/// <param name="excludingPropertyNames">Collection of properties names to exclude in generation.</param>
		/// <returns>String of properties of <paramref name="metaItem"/>.</returns>
		public static string GenerateProperties(IMetaItem metaItem, int tabCount, params string[] excludingPropertyNames) {
			return GenerateProperties(metaItem, tabCount, ",", null, excludingPropertyNames);
		}

		/// <summary>
		/// Generates type alias by <paramref name="type"/>.
		/// </summary>
		/// <param name="type">Type for generation.</param>
		/// <returns>Type alias.</returns>
		public static string GenerateTypeAlias(Type type) {
			// These types are emitted by short name, so the generated file needs their namespaces
			// imported.
			if (type == typeof(Guid) || type == typeof(DateTime) || type == typeof(System.IO.Stream)) {
				return type.Name;
			}
			if (type == typeof(bool)) {
				return "bool";
			}
			if (type.IsEnum) {
				return type.FullName;
			}
			if (type == typeof(string)) {
				return "string";
			}
			if (type == typeof(long) || type == typeof(ulong)) {
				return type == typeof(long) ? "long" : "ulong";
			}
			if (type == typeof(short) || type == typeof(ushort)) {
				return type == typeof(short) ? "short" : "ushort";
			}
			if (type.IsPrimitive) {
				// Digits are stripped from lower-cased names, so "Int32" becomes "int" and
				// "Double" becomes "double". "Single" becomes "single", which is not a C# keyword.
				return _typeAliasUnnecessaryChars.Replace(type.Name.ToLower(), string.Empty);
			}
			if (type == typeof(ICompositeObjectList<ICompositeObject>)) {
				return "ICompositeObjectList<ICompositeObject>";
			}
			return type.Name;
		}

		/// <summary>
		/// Generates type alias by <paramref name="type"/>.
		/// </summary>
		/// <param name="type">Type for generation.</param>
		/// <param name="isCollection">Flag isCollection.</param>
		/// <returns>Type Alias.</returns>
		public static string GenerateTypeAlias(Type type, bool isCollection) {
			if (!isCollection) {
				return GenerateTypeAlias(type);
			}
			return "Collection<" + GenerateTypeAlias(type) + ">";
		}

		/// <returns>Default value for <paramref name="type"/>.</returns>
		public static string GenerateDefValue(Type type) {
			return GenerateValue(type.GetDefValue());
		}

		/// <summary>
		/// Generates mobile localizable strings from collection.
		/// </summary>
		/// <param name="localizableStrings">Localizable strings.</param>
		/// <returns>String of localizable strings.</returns>
		public static string GenerateMobileLocalizableStrings(SchemaLocalizableStringCollection localizableStrings) {
			return GenerateMobileLocalizableStrings(localizableStrings.ToDictionary(key => key.Name, value => value.Value.ToString()));
		}

		/// <summary>
		/// Generates mobile localizable strings from collection.
		/// </summary>
		/// <param name="resourceSet">Localizable strings.</param>
		/// <returns>String of localizable strings.</returns>
		public static string GenerateMobileLocalizableStrings(ResourceSet resourceSet) {
			// Duplicate keys are impossible here, while a null resource value would throw in
			// ToString.
			return GenerateMobileLocalizableStrings(resourceSet.Cast<DictionaryEntry>().ToDictionary(r => r.Key.ToString(), r => r.Value.ToString()));
		}

		/// <summary>
		/// Generates mobile localizable strings from collection.
		/// </summary>
		/// <param name="stringCollection">String collection.</param>
		/// <returns>String of localizable strings.</returns>
		public static string GenerateMobileLocalizableStrings(IDictionary<string, string> stringCollection) {
			// An empty collection gives an empty string rather than an empty Ext.apply call.
			if (stringCollection.Count == 0) {
				return string.Empty;
			}
			var strBuilder = new StringBuilder("Ext.apply(LocalizableStrings, {\n");
			bool first = true;
			foreach (var entry in stringCollection) {
				if (!first) {
					strBuilder.Append(",\n");
				}
				var key = entry.Key;
				strBuilder.Append("\"").Append(key).Append("\": ");
				var str = entry.Value ?? string.Empty;
				str = str.Replace(@"\", @"\\");
				str = str.Replace("\"", "\\\"");
				// A value starting with "[" or "{" is written raw as a JavaScript array or object.
				// Backslashes and quotes are still escaped first.
				if (str.StartsWith("[") || str.StartsWith("{")) {
					strBuilder.Append(str);
				} else {
					strBuilder.Append("\"").Append(str).Append("\"");
				}
				first = false;
			}
			strBuilder.Append("\n});\n");
			return strBuilder.ToString();
		}

		/// <summary>
		/// Generates if preprocessor directive.
		/// </summary>
		/// <param name="symbol">Symbol of condition.</param>
		/// <returns>Result string.</returns>
		public static string GenerateIfPreprocessorDirective(string symbol)
		{
			return "#if " + symbol;
		}

		/// <summary>
		/// Generates endif preprocessor directive.
		/// </summary>
		/// <returns>Result string.</returns>
		public static string GenerateEndifPreprocessorDirective()
		{
			return "#endif";
		}

		/// <summary>
		/// Given an EntitySchemaColumn object, generates a code that a getting column value from an entity.
		/// </summary>
		/// <param name="entitySchemaColumn">Entity schema column.</param>
		/// <param name="parameterPath">Parameter path to entity.</param>
		/// <returns>Result code.</returns>
		public static string GenerateEntityColumnValue(EntitySchemaColumn entitySchemaColumn, string parameterPath = "entity")
		{
			string columnValueName = entitySchemaColumn.ColumnValueName;
			Type valuetype = entitySchemaColumn.DataValueType.ValueType;
			string alias = GenerateTypeAlias(valuetype);
			// Reading an unloaded column falls back to the type's default literal, so the
			// generated code never reads a column that was not fetched.
			return "(" + parameterPath + ".IsColumnValueLoaded(" + parameterPath + ".Schema.Columns.GetByName(\"" + entitySchemaColumn.Name + "\").ColumnValueName) ? " +
				   parameterPath + ".GetTypedColumnValue<" + alias + ">(\"" + columnValueName + "\") : " + GenerateDefValue(valuetype) + ")";
		}

		public static void ConvertToCodeConstString(string codeString, StringBuilder finalCodeString) {
			int startIndex = 0;
			foreach (Match match in _regexConstString.Matches(codeString)) {
				if (match.Groups.Count != 2) {
					continue;
				}
				// The text between the previous literal and this one is converted. The literal
				// itself is copied unchanged, so the digits and slashes inside quotes are never
				// touched by the decimal rewriting.
				var processingValue = codeString.Substring(startIndex, match.Groups[1].Index - startIndex);
				if (processingValue.Length > 0) {
					finalCodeString.Append(ConvertToDecimalsInCode(processingValue));
				}
				finalCodeString.Append(match.Groups[1].Value);
				startIndex = match.Groups[1].Index + match.Groups[1].Length;
			}
			// Code after the last literal, or the whole input when it holds no literal at all,
			// still goes through the decimal conversion.
			if (startIndex < codeString.Length) {
				finalCodeString.Append(ConvertToDecimalsInCode(codeString.Substring(startIndex)));
			}
		}

		/// <summary>
		/// Converts lookup value macros to code.
		/// </summary>
		public static void ConvertToCodeLookupValueMacros(StringBuilder code) {
			MatchCollection lookupValueMacrosMatches = _regexLookupValueMacros.Matches(code.ToString());
			foreach (Match lookupValueMacrosMatch in lookupValueMacrosMatches) {
				if (lookupValueMacrosMatch.Groups.Count != 3) {
					continue;
				}
				// Only the second segment, the record id, is used. When it is not a GUID the macro
				// is left in the code unchanged.
				var valueTmp = lookupValueMacrosMatch.Groups[2].Value;
				Guid valueGuid;
				if (Guid.TryParse(valueTmp, out valueGuid)) {
					code.Replace(lookupValueMacrosMatch.Value, "new Guid(\"" + valueTmp + "\")");
				}
			}
		}

		public static void ConvertToCodeSysVariableMacros(UserConnection userConnection, StringBuilder code) {
			// CurrentTime has to be rewritten first. Otherwise the general loop below would cast
			// it directly to its value type rather than build a full DateTime.
			ConvertToCodeCurrentTimeSysVariableMacrosOnly(code);
			MatchCollection sysVariableValueMacrosMatches = _regexSysVariableMacros.Matches(code.ToString());
			foreach (Match sysVariableValueMacrosMatch in sysVariableValueMacrosMatches) {
				if (sysVariableValueMacrosMatch.Groups.Count != 2) {
					continue;
				}
				// GetInstanceByName is given the raw macro name. The cast in the generated code
				// uses the value type's short name, so the generated file must be able to resolve
				// that name.
				SystemValue systemValue = userConnection.SystemValueManager.GetInstanceByName(sysVariableValueMacrosMatch.Groups[1].Value);
				code.Replace(sysVariableValueMacrosMatch.Value,
					string.Concat("((", systemValue.ValueType.ValueType.Name, ")", "UserConnection.SystemValueManager.GetValue(UserConnection, \"",
						systemValue.Name, "\"))"));
			}
		}

		public static void ConvertToCodeBooleanMacros(StringBuilder sb) {
			MatchCollection boolValueMacrosMatches = _regexBooleanMacros.Matches(sb.ToString());
			foreach (Match booleanValueMacrosMatch in boolValueMacrosMatches) {
				// The captured text is lower-cased, so "True" becomes the C# keyword "true". No
				// check is made that it is a boolean.
				sb.Replace(booleanValueMacrosMatch.Value, booleanValueMacrosMatch.Groups[1].Value.ToLower());
			}
		}

		public static void ConvertToCodeSysSettingsMacros(UserConnection userConnection, StringBuilder code,
			Func<string, string, string> getCodeConvertionTemplateSysSettings = null) {

			if (getCodeConvertionTemplateSysSettings == null) {
				getCodeConvertionTemplateSysSettings = GetCodeConvertionTemplateSysSettings;
			}

			MatchCollection sysSettingsMacrosMatches = GetRegexSysSettingsMacros().Matches(code.ToString());
			foreach (Match sysSettingsMacrosMatch in sysSettingsMacrosMatches) {
				GroupCollection matchGroups = sysSettingsMacrosMatch.Groups;
				var sysSettingsCode = matchGroups[1].Value;

				// An explicit type in the form [#SysSettings.Code<Type>#] skips the lookup.
				// Without it the type is read from the settings store, and a missing or empty type
				// throws ItemNotFoundException.
				string valueTypeName = matchGroups[2].Success
					? matchGroups[2].Value
					: GetSysSettingsValueTypeName(userConnection, sysSettingsCode);
				var codeConvertionTemplateSysSettings = getCodeConvertionTemplateSysSettings(valueTypeName, sysSettingsCode);

				code.Replace(sysSettingsMacrosMatch.Value, codeConvertionTemplateSysSettings);
			}
		}

		public static void ConvertToCodeTimeSpanValueMacros(StringBuilder sb) {
			MatchCollection timeValueMacrosMatches = _regexTimeValueMacros.Matches(sb.ToString());
			foreach (Match timeValueMacrosMatch in timeValueMacrosMatches) {
				if (timeValueMacrosMatch.Groups.Count != 2) {
					continue;
				}
				sb.Replace(timeValueMacrosMatch.Value, "Convert.ToDateTime(\"" + timeValueMacrosMatch.Groups[1].Value + "\").TimeOfDay");
			}
		}

		public static void ConvertToCodeDateTimeValueMacros(StringBuilder sb, Regex dateTimeRegex) {
			MatchCollection valueMacrosMatches = dateTimeRegex.Matches(sb.ToString());
			foreach (Match valueMacrosMatch in valueMacrosMatches) {
				if (valueMacrosMatch.Groups.Count != 2) {
					continue;
				}
				sb.Replace(valueMacrosMatch.Value, ConvertToCodeDateTime(valueMacrosMatch.Groups[1].Value));
			}
		}

		/// <summary>
		/// Конвертирует значения которые соответсвуют макросу 
		/// <see cref="TimeValueMacros"/> или являются
		/// экземпляром класса <see cref="DateTime"/> или является частью
		/// выражении <see cref="TimeSpan"/>. 
		/// Конвертирует эти выражения в код на языке с#
		/// </summary>
		/// <param name="sb">Code to convert.</param>
		public static void ConvertToCodeAllDateTimeValuesMacros(StringBuilder sb)
		{
			// The order matters. A whole-expression time macro becomes a DateTime first. Any time
			// macros still left are then turned into TimeSpan through TimeOfDay, and only after
			// that are date and date-time macros rewritten.
			ConvertToCodeDateTimeValueMacros(sb, _regexTimeValueMacrosOnly);
			ConvertToCodeTimeSpanValueMacros(sb);
			ConvertToCodeDateTimeValueMacros(sb, _regexDateValueMacros);
			ConvertToCodeDateTimeValueMacros(sb, _regexDateTimeValueMacros);
		}

		public static void ConvertToCodeSamplingColumnValueMacros(UserConnection userConnection, StringBuilder code, Guid packageUId, ProcessSchemaParameter parameter) {
			// A null parameter leaves the code untouched. Otherwise the schema is resolved once
			// for each match from the parameter's reference schema.
			if (parameter == null) {
				return;
			}
			MatchCollection columnValueMacrosMatches = _regexSamplingColumnValueMacros.Matches(code.ToString());
			foreach (Match columnValueMacrosMatch in columnValueMacrosMatches) {
				if (columnValueMacrosMatch.Groups.Count != 2) {
					continue;
				}
				EntitySchemaColumn column = userConnection.EntitySchemaManager.GetInstanceFromMetaData(
					parameter.ReferenceSchemaUId, userConnection, packageUId).GetSchemaColumnByMetaPath(columnValueMacrosMatch.Groups[1].Value);
				code.Replace(columnValueMacrosMatch.Value, GenerateEntityColumnValue(column));
			}
		}

		public static void ConvertToCodeEntityColumnValueMacros(UserConnection userConnection, StringBuilder sb, string recordIdPath) {
			MatchCollection columnValueMacrosMatches = _regexEntityColumnValueMacros.Matches(sb.ToString());
			foreach (Match columnValue in columnValueMacrosMatches) {
				if (!columnValue.Success) continue;
				var entitySchemaUId = columnValue.Groups["EntitySchemaUId"].Value;
				var entitySchemaColumnMetaPath = columnValue.Groups["EntitySchemaColumnMetaPath"].Value;
				// new Guid throws on a bare 32-digit value only if it is malformed. Both forms the
				// pattern accepts parse.
				var column = userConnection.EntitySchemaManager.GetInstanceByUId(new Guid(entitySchemaUId))
					.GetSchemaColumnByMetaPath(entitySchemaColumnMetaPath);
				// The value is fetched at runtime through ValueProvider with the record-id path.
				// The cast uses the column type's short name.
				var code = $@"(({column.ValueType.Name})ValueProvider.GetEntityColumnValue(new Guid(""{entitySchemaUId}""), ""{recordIdPath}"", ""{entitySchemaColumnMetaPath}""))";
				sb.Replace(columnValue.Value, code);
			}
		}

		/// <summary>
		/// Generates code of a value of an extended type.
		/// </summary>
		/// <param name="value">Value to generate.</param>
		/// <returns>Generated code or <c>null</c> if the value is not handled.</returns>
		public delegate string OnGenerateExtendedTypeValue(object value);

		#endregion

	}

	#endregion

}
