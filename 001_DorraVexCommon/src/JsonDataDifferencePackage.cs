namespace DorraVex.Common
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Text.RegularExpressions;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	#region Class: JsonDataDifferencePackage

	/// <summary>
	/// Пакет изменений данных JSON: отличия данных от родительских данных, которые применяются к
	/// родительским данным, чтобы получить данные обратно.
	/// </summary>
	/// <remarks>
	/// Objects are compared property by property. Collections whose items all have a distinct UId are
	/// compared item by item, the item being selected in the path as <c>["{UId}"]</c>; new items are
	/// appended. Any other changed value, or a collection whose kept items changed order, is set whole.
	/// The package is written as a JSON array of its items.
	/// </remarks>
	public class JsonDataDifferencePackage
	{

		#region Constants: Private

		private const string ItemKeyPropertyName = "UId";
		private const string OperationPropertyName = "Operation";
		private const string PathPropertyName = "Path";
		private const string ValuePropertyName = "Value";

		#endregion

		#region Fields: Private

		private static readonly Regex _pathSegmentRegex = new Regex("\\[\"(?<key>[^\"]*)\"\\]|(?<name>[^.\\[]+)",
			RegexOptions.Compiled);

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создает пустой пакет.
		/// </summary>
		public JsonDataDifferencePackage() {
			Differences = new List<JsonDataDifferenceItem>();
		}

		/// <summary>
		/// Читает пакет, записанный <see cref="Write"/>.
		/// </summary>
		/// <param name="rawData">Текст пакета; пустой текст - пакет без изменений.</param>
		public JsonDataDifferencePackage(string rawData) : this() {
			if (string.IsNullOrWhiteSpace(rawData)) {
				return;
			}
			foreach (JObject item in ((JArray)ParseToken(rawData)).Children<JObject>()) {
				var operation = (JsonDataDifferenceOperation)Enum.Parse(typeof(JsonDataDifferenceOperation),
					(string)item[OperationPropertyName]);
				JToken value = item[ValuePropertyName];
				Differences.Add(new JsonDataDifferenceItem(operation, (string)item[PathPropertyName],
					value == null ? null : value.ToString(Formatting.None)));
			}
		}

		/// <summary>
		/// Создает пакет отличий данных от родительских данных.
		/// </summary>
		/// <param name="data">Данные.</param>
		/// <param name="parentData">Родительские данные.</param>
		public JsonDataDifferencePackage(string data, string parentData) : this() {
			Compare(ParseToken(parentData), ParseToken(data), string.Empty);
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Изменения пакета в порядке применения.
		/// </summary>
		public List<JsonDataDifferenceItem> Differences { get; }

		#endregion

		#region Methods: Private

		private static JToken ParseToken(string value) {
			if (string.IsNullOrWhiteSpace(value)) {
				return new JObject();
			}
			using (var reader = new JsonTextReader(new StringReader(value)) {
				DateParseHandling = DateParseHandling.None,
				FloatParseHandling = FloatParseHandling.Decimal
			}) {
				return JToken.ReadFrom(reader);
			}
		}

		private static string CombinePath(string path, string segment) {
			return string.IsNullOrEmpty(path) ? segment : path + "." + segment;
		}

		private static string GetItemSegment(string key) {
			return "[\"" + key + "\"]";
		}

		private static string GetItemKey(JToken item) {
			return (item as JObject)?[ItemKeyPropertyName]?.Type == JTokenType.String
				? (string)item[ItemKeyPropertyName]
				: null;
		}

		private static bool GetIsKeyedCollection(JArray collection, out List<string> keys) {
			keys = collection.Select(GetItemKey).ToList();
			return keys.All(key => !string.IsNullOrEmpty(key)) &&
				keys.Distinct(StringComparer.OrdinalIgnoreCase).Count() == keys.Count;
		}

		private static JToken FindItem(JArray collection, string key) {
			return collection.FirstOrDefault(item => string.Equals(GetItemKey(item), key,
				StringComparison.OrdinalIgnoreCase));
		}

		private void AddDifference(JsonDataDifferenceOperation operation, string path, JToken value) {
			Differences.Add(new JsonDataDifferenceItem(operation, path, value?.ToString(Formatting.None)));
		}

		private void Compare(JToken parent, JToken child, string path) {
			if (parent is JObject parentObject && child is JObject childObject) {
				foreach (JProperty property in childObject.Properties()) {
					string propertyPath = CombinePath(path, property.Name);
					JProperty parentProperty = parentObject.Property(property.Name);
					if (parentProperty == null) {
						AddDifference(JsonDataDifferenceOperation.Add, propertyPath, property.Value);
					} else {
						Compare(parentProperty.Value, property.Value, propertyPath);
					}
				}
				foreach (JProperty parentProperty in parentObject.Properties()) {
					if (childObject.Property(parentProperty.Name) == null) {
						AddDifference(JsonDataDifferenceOperation.Remove, CombinePath(path, parentProperty.Name), null);
					}
				}
				return;
			}
			if (parent is JArray parentCollection && child is JArray childCollection &&
					GetIsKeyedCollection(parentCollection, out List<string> parentKeys) &&
					GetIsKeyedCollection(childCollection, out List<string> childKeys) &&
					GetIsOrderKept(parentKeys, childKeys)) {
				foreach (JToken childItem in childCollection) {
					string key = GetItemKey(childItem);
					string itemPath = CombinePath(path, GetItemSegment(key));
					JToken parentItem = FindItem(parentCollection, key);
					if (parentItem == null) {
						AddDifference(JsonDataDifferenceOperation.Add, itemPath, childItem);
					} else {
						Compare(parentItem, childItem, itemPath);
					}
				}
				foreach (string key in parentKeys.Where(key => FindItem(childCollection, key) == null)) {
					AddDifference(JsonDataDifferenceOperation.Remove, CombinePath(path, GetItemSegment(key)), null);
				}
				return;
			}
			if (!JToken.DeepEquals(parent, child)) {
				AddDifference(JsonDataDifferenceOperation.Set, path, child);
			}
		}

		/// <summary>
		/// Items are compared one by one only when applying keeps their order: the kept items are in the
		/// same order and every new item comes after them, since new items are appended.
		/// </summary>
		private static bool GetIsOrderKept(List<string> parentKeys, List<string> childKeys) {
			var keptKeys = new HashSet<string>(parentKeys.Intersect(childKeys, StringComparer.OrdinalIgnoreCase),
				StringComparer.OrdinalIgnoreCase);
			List<string> parentKept = parentKeys.Where(keptKeys.Contains).ToList();
			List<string> childKept = childKeys.Take(keptKeys.Count).ToList();
			return parentKept.SequenceEqual(childKept, StringComparer.OrdinalIgnoreCase) &&
				childKeys.Skip(keptKeys.Count).All(key => !keptKeys.Contains(key));
		}

		private static List<Match> SplitPath(string path) {
			return _pathSegmentRegex.Matches(path ?? string.Empty).Cast<Match>().ToList();
		}

		private static JToken GetChild(JToken token, Match segment, bool create) {
			if (segment.Groups["key"].Success) {
				return token is JArray collection ? FindItem(collection, segment.Groups["key"].Value) : null;
			}
			if (!(token is JObject jObject)) {
				return null;
			}
			string name = segment.Groups["name"].Value;
			JToken child = jObject[name];
			if (child == null && create) {
				child = new JObject();
				jObject[name] = child;
			}
			return child;
		}

		private static JToken ApplyDifference(JToken root, JsonDataDifferenceItem difference) {
			List<Match> segments = SplitPath(difference.Path);
			bool isRemove = difference.Operation == JsonDataDifferenceOperation.Remove;
			JToken value = isRemove ? null : (difference.Value == null ? JValue.CreateNull() : ParseToken(difference.Value));
			if (segments.Count == 0) {
				return isRemove ? new JObject() : value;
			}
			JToken current = root;
			for (int i = 0; i < segments.Count - 1 && current != null; i++) {
				current = GetChild(current, segments[i], !isRemove);
			}
			Match last = segments[segments.Count - 1];
			if (last.Groups["key"].Success && current is JArray collection) {
				JToken item = FindItem(collection, last.Groups["key"].Value);
				if (isRemove) {
					item?.Remove();
				} else if (item != null) {
					item.Replace(value);
				} else {
					collection.Add(value);
				}
			} else if (current is JObject jObject) {
				string name = last.Groups["name"].Value;
				if (isRemove) {
					jObject.Remove(name);
				} else {
					jObject[name] = value;
				}
			}
			return root;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Признак наличия изменения по пути.
		/// </summary>
		/// <param name="path">Путь.</param>
		public bool HasDifferenceItem(string path) {
			return Differences.Any(item => item.Path == path);
		}

		/// <summary>
		/// Удаляет изменения, удовлетворяющие условию.
		/// </summary>
		/// <param name="match">Условие.</param>
		public void RemoveMatchedDifferences(Func<JsonDataDifferenceItem, bool> match) {
			Differences.RemoveAll(item => match(item));
		}

		/// <summary>
		/// Записывает пакет в текст.
		/// </summary>
		public string Write() {
			var items = new JArray();
			foreach (JsonDataDifferenceItem difference in Differences) {
				var item = new JObject {
					[OperationPropertyName] = difference.Operation.ToString(),
					[PathPropertyName] = difference.Path
				};
				if (difference.Value != null) {
					item[ValuePropertyName] = ParseToken(difference.Value);
				}
				items.Add(item);
			}
			return items.ToString(Formatting.None);
		}

		/// <summary>
		/// Применяет изменения к данным.
		/// </summary>
		/// <param name="data">Родительские данные.</param>
		/// <param name="formatting">Форматирование результата.</param>
		/// <returns>Данные с изменениями.</returns>
		public string Apply(string data, Formatting formatting) {
			JToken root = ParseToken(data);
			foreach (JsonDataDifferenceItem difference in Differences) {
				root = ApplyDifference(root, difference);
			}
			return root.ToString(formatting);
		}

		/// <summary>
		/// Применяет изменения к данным потока; поток читается с текущей позиции.
		/// </summary>
		/// <param name="data">Поток родительских данных.</param>
		/// <returns>Новый поток данных с изменениями, установленный в начало.</returns>
		public Stream Apply(Stream data) {
			string source;
			using (var reader = new StreamReader(data, Encoding.UTF8, true, 1024, true)) {
				source = reader.ReadToEnd();
			}
			return new MemoryStream(new UTF8Encoding(false).GetBytes(Apply(source, Formatting.None)));
		}

		#endregion

	}

	#endregion

}
