/*
 * A sequence flow that decides whether it is taken by reading one process parameter and comparing
 * it with expected values stored on the flow. CheckCondition first requires a non-empty
 * ParameterPathes, then uses ResultParameterName to pick one of three checks. Each check reads
 * only the first path, from the instance parameter store if one is set and otherwise from
 * ParameterStore keyed by the process UId. WriteProperties and ReadProperties persist the
 * parameter name and the two expected-value lists, with the lists stored as JSON array strings.
 * Equals compares the same three values on top of base equality.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using DorraVex.Common;
	using Newtonsoft.Json;

	/// <summary>
	/// Implementation of the conditional flow.
	/// It allows to manage the direction of work depending on the condition.
	/// The condition is the specified received result of the activities.
	/// </summary>
	public class ConditionalSequenceFlow : SequenceFlow
	{
		#region Fields: Private

		/// <summary>
		/// Keys under which WriteProperties stores these values and ReadProperties matches them; if
		/// they change, data written earlier no longer matches any case in ReadProperties.
		/// </summary>
		private const string ActivityResultsPropertyName = "IG1";
		private const string ResultParameterNamePropertyName = "IG2";
		private const string PressedButtonsCodePropertyName = "IG3";

		#endregion

		#region Constructors: Public

		/// <inheritdoc/>
		public ConditionalSequenceFlow(FlowSchema flowSchema)
				: base(flowSchema, "CSF") {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// List of activity classes identifiers
		/// </summary>
		public LinkedList<Guid> ActivityResults { get; internal set; }

		/// <summary>
		/// Collection of buttons codes to verify that sequenceFlow button is pressed.
		/// </summary>
		public LinkedList<string> PressedButtonsCode { get; internal set; }

		/// <summary>
		/// Contains name of parameter that must contain activity results to determine path to next activities.
		/// </summary>
		public string ResultParameterName {
			get;
			internal set;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Two nulls count as equal, and null against non-null does not. Otherwise elements are
		/// compared in order, so [a, b] against [b, a] gives false.
		/// </summary>
		private static bool GetIsSequenceEqual<T>(IEnumerable<T> first, IEnumerable<T> second) {
			if (first == null) {
				return second == null;
			}
			return second != null && first.SequenceEqual(second);
		}

		/// <summary>
		/// The instance store is read by path alone, while the fallback ParameterStore also needs
		/// the process UId; the Guid overload below follows the same rule.
		/// </summary>
		private bool TryGetParameterValue(Guid processUId, string path, out string value) {
			if (InstanceParameterStore == null) {
				return ParameterStore.TryGetParameterValue(processUId, path, out value);
			}
			return InstanceParameterStore.TryGetParameterValue(path, out value);
		}

		private bool TryGetParameterValue(Guid processUId, string path, out Guid value) {
			if (InstanceParameterStore == null) {
				return ParameterStore.TryGetParameterValue(processUId, path, out value);
			}
			return InstanceParameterStore.TryGetParameterValue(path, out value);
		}

		/// <summary>
		/// The condition holds when the Guid stored under the first path is one of ActivityResults;
		/// a value that cannot be read gives false.
		/// </summary>
		private bool CheckActivityResult(Guid processUId) {
			string path = ParameterPathes.First.Value;
			if (TryGetParameterValue(processUId, path, out Guid activityResult)) {
				return ActivityResults.Contains(activityResult);
			}
			return false;
		}

		/// <summary>
		/// The parameter holds a JSON array of Guids, and the method returns true at the first one
		/// found in ActivityResults. For example, "[g1, g2]" with ActivityResults {g2} misses on g1
		/// and returns true on g2.
		/// </summary>
		private bool CheckResultDecisions(Guid processUId) {
			string path = ParameterPathes.First.Value;
			if (!TryGetParameterValue(processUId, path, out string result)) {
				return false;
			}
			ICollection<Guid> resultDecisions = JsonConvert.DeserializeObject<Collection<Guid>>(result);
			foreach (Guid resultDecision in resultDecisions) {
				if (ActivityResults.Contains(resultDecision)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Missing button codes are reported through ThrowExceptionObjectNullOrEmpty before
		/// anything is read. The stored code must then equal one of the codes exactly, because
		/// string equality is ordinal and case-sensitive.
		/// </summary>
		private bool CheckPressedButtonCode(Guid processUId) {
			if (PressedButtonsCode.IsNullOrEmpty()) {
				ThrowExceptionObjectNullOrEmpty("PressedButtonsCode");
			}
			string path = ParameterPathes.First.Value;
			if (TryGetParameterValue(processUId, path, out string pressedButtonCode)) {
				return PressedButtonsCode.Contains(pressedButtonCode);
			}
			return false;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override void WriteProperties(DataWriter dataWriter) {
			base.WriteProperties(dataWriter);
			// ResultParameterName is written every time, but each list is written only when it has
			// items, so an empty list leaves no entry.
			dataWriter.WriteValue(ResultParameterNamePropertyName, ResultParameterName, string.Empty);
			if (!ActivityResults.IsNullOrEmpty()) {
				string guidsString = JsonConvert.SerializeObject(ActivityResults);
				dataWriter.WriteValue(ActivityResultsPropertyName, guidsString, string.Empty);
			}
			if (!PressedButtonsCode.IsNullOrEmpty()) {
				string codesString = JsonConvert.SerializeObject(PressedButtonsCode);
				dataWriter.WriteValue(PressedButtonsCodePropertyName, codesString, string.Empty);
			}
		}

		/// <inheritdoc />
		public override void ReadProperties(DataReader dataReader) {
			// The base reads its own properties first; a name that matches none of these cases is
			// left unchanged.
			base.ReadProperties(dataReader);
			switch (dataReader.CurrentName) {
				case ActivityResultsPropertyName:
					string guidsString = dataReader.GetStringValue();
					ActivityResults = JsonConvert.DeserializeObject<LinkedList<Guid>>(guidsString);
					break;
				case ResultParameterNamePropertyName:
					ResultParameterName = dataReader.GetStringValue();
					break;
				case PressedButtonsCodePropertyName:
					string codesString = dataReader.GetStringValue();
					PressedButtonsCode = JsonConvert.DeserializeObject<LinkedList<string>>(codesString);
					break;
			}
		}

		/// <inheritdoc />
		public override bool CheckCondition(Guid processUId) {
			// "ResultDecisions" runs the JSON-array check. "ActivityResult" and "ResultParameter"
			// both run the single-Guid check. "PressedButtonCode" runs the button check. Any other
			// value, including null, throws NotSupportedException.
			if (ParameterPathes.IsNullOrEmpty()) {
				ThrowExceptionObjectNullOrEmpty("ParameterPathes");
			}
			switch (ResultParameterName) {
				case "ResultDecisions":
					return CheckResultDecisions(processUId);
				case "ActivityResult":
				case "ResultParameter":
					return CheckActivityResult(processUId);
				case "PressedButtonCode":
					return CheckPressedButtonCode(processUId);
				default:
					throw new NotSupportedException(ResultParameterName);
			}
		}

		/// <inheritdoc />
		public override bool Equals(object obj) {
			var csf = obj as ConditionalSequenceFlow;
			if (csf == null) {
				return false;
			}
			if (!base.Equals(obj) || (ResultParameterName != csf.ResultParameterName)) {
				return false;
			}
			if (!GetIsSequenceEqual(ActivityResults, csf.ActivityResults)) {
				return false;
			}
			return GetIsSequenceEqual(PressedButtonsCode, csf.PressedButtonsCode);
		}

		/// <inheritdoc />
		public override int GetHashCode() {
			// The hash comes from the base alone, so flows that differ only in these lists or the
			// parameter name can still share a hash.
			return base.GetHashCode();
		}

	#endregion
	}
}
