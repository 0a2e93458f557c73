/*
 * Models one element of a flow schema: its identity, the schema, service and parameter stores it
 * works with, and its parameter paths. WriteProperties and ReadProperties persist the scalar
 * fields under short keys, with the paths stored as one ';'-separated string and split back on
 * read. Accept asks every Visited handler for the elements that follow this one and passes their
 * combined list to the visitor. Clone copies through the copying constructor, which shares the
 * referenced objects and does not carry Visited subscriptions.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Globalization;
	using DorraVex.Common;

	[DebuggerDisplay("Name = {Name}")]
	public class FlowElement : IFlowElement
	{
		#region Constants: Private

		/// <summary>
		/// Separates parameter paths in their stored form, so a path that itself holds ';' comes
		/// back as two entries.
		/// </summary>
		private const char ParameterPathPropertyValueDelimiter = ';';

		#endregion

		#region Constants: Private

		private const string UIdPropertyName = "IB1";

		private const string NamePropertyName = "IB2";

		private const string BpmnElementNamePropertyName = "IB3";

		private const string ParameterPathPropertyName = "IB4";

		private const string IsUsedInEventSubProcessPropertyName = "IB5";

		private const string IgnoreErrorsPropertyName = "IB6";

		#endregion

		#region Fields: Private

		private JsonDataWriterSettings _dataWriterSettings;

		#endregion

		#region Constructors: Protected

		protected FlowElement() { }

		protected FlowElement(string bpmnElementName) {
			ValidateUtilities.CheckArgumentNullOrEmpty(bpmnElementName, "bpmnElementName");
			BpmnElementName = bpmnElementName;
		}

		/// <summary>
		/// Copies references, not contents: the copy shares ParameterPathes, the stores and the
		/// service with the source, so changing the path list through one changes it for both.
		/// </summary>
		protected FlowElement(FlowElement flowElement) {
			UId = flowElement.UId;
			Name = flowElement.Name;
			BpmnElementName = flowElement.BpmnElementName;
			FlowSchema = flowElement.FlowSchema;
			ParameterPathes = flowElement.ParameterPathes;
			ParameterStore = flowElement.ParameterStore;
			InstanceParameterStore = flowElement.InstanceParameterStore;
			FlowService = flowElement.FlowService;
			IgnoreErrors = flowElement.IgnoreErrors;
			IsUsedInEventSubProcess = flowElement.IsUsedInEventSubProcess;
		}

		#endregion

		#region Constructors: Public

		public FlowElement(FlowSchema flowSchema, string bpmnElementName) : this(bpmnElementName) {
			ValidateUtilities.CheckArgumentNull(flowSchema, "flowSchema");
			FlowSchema = flowSchema;
		}

		#endregion

		#region Events: Public

		/// <summary>
		/// Each handler returns the elements reached from the given one; OnVisited merges the
		/// results of every subscriber.
		/// </summary>
		public event Func<FlowElement, IEnumerable<FlowElement>> Visited;

		#endregion

		#region Properties: Protected

		protected JsonDataWriterSettings DataWriterSettings {
			get {
				// Built once on first access and reused afterwards: compact JSON with default
				// values written out.
				return _dataWriterSettings ?? (_dataWriterSettings = new JsonDataWriterSettings() {
					Formatting = Newtonsoft.Json.Formatting.None,
					WriteDefValues = true
				});
			}
		}

		#endregion

		#region Properties

		internal virtual bool UseClonedInstance {
			get {
				return false;
			}
		}

		internal IFlowService FlowService {
			get;
			set;
		}

		internal virtual bool ForceSaveState {
			get {
				return false;
			}
		}

		internal IProcessInstanceParameterStore InstanceParameterStore {
			get;
			set;
		}

		internal bool IgnoreErrors {
			get;
			set;
		}

		#endregion

		#region Properties: Public

		public Guid UId {
			get; set;
		}

		public string Name {
			get; set;
		}

		public string BpmnElementName {
			get; private set;
		}

		public FlowSchema FlowSchema {
			get; internal set;
		}

		public IProcessParameterStore ParameterStore {
			get;
			set;
		}

		public LinkedList<string> ParameterPathes {
			get;
			set;
		}

		public bool IsUsedInEventSubProcess {
			get;
			set;
		}

		#endregion

		#region Methods: Private


		/// <summary>
		/// With no subscribers the visit yields an empty list, and Accept still calls the visitor
		/// with it.
		/// </summary>
		private IEnumerable<FlowElement> OnVisited(FlowElement flowElement) {
			var handler = Visited;
			if (handler == null) {
				return new List<FlowElement>();
			}
			Delegate[] delegates = handler.GetInvocationList();
			return InvokeDelegates(new object[] {flowElement}, delegates);
		}

		/// <summary>
		/// Invoking the multicast delegate directly would return only the last handler's result, so
		/// each delegate in the invocation list runs on its own and its sequence is appended in
		/// subscription order; a handler returning null makes AddRange throw.
		/// </summary>
		private static IEnumerable<FlowElement> InvokeDelegates(object[] args, Delegate[] delegates) {
			var res = new List<FlowElement>();
			foreach (Delegate d in delegates) {
				var r = (IEnumerable<FlowElement>) d.Method.Invoke(d.Target, args);
				res.AddRange(r);
			}
			return res;
		}

		private void FillParameterPaths(string propertyValue) {
			if (StringUtilities.IsNullOrEmpty(propertyValue)) {
				return;
			}
			// Empty entries are kept: "a;;b" gives three paths, the middle one empty.
			var parameterPathArray = propertyValue.Split(ParameterPathPropertyValueDelimiter);
			if (parameterPathArray.Length == 0) {
				return;
			}
			var parameterPathList = new LinkedList<string>();
			parameterPathList.AddRange(parameterPathArray);
			// Replaces any list set earlier instead of adding to it; null or empty input leaves
			// ParameterPathes unchanged.
			ParameterPathes = parameterPathList;
		}

		#endregion

		#region Methods: Protected

		protected void ThrowExceptionObjectNullOrEmpty(string objectName) {
			throw new NullOrEmptyException(new LocalizableString("DorraVex.Common", "Exception.ObjectNullOrEmpty"),
				objectName);
		}

		#endregion

		#region Methods: Internal

		internal virtual void SubscribeOnVisited(Func<FlowElement, IEnumerable<FlowElement>> defaultHandler) {
			Visited += defaultHandler;
		}

		#endregion

		#region Methods: Public

		public override bool Equals(object obj) {
			var flowElement = obj as FlowElement;
			if (flowElement == null) {
				return false;
			}
			// Equal only when UId, Name and BpmnElementName all match; hashing on UId alone stays
			// consistent because equal elements always share a UId.
			return UId == flowElement.UId && Name == flowElement.Name &&
				BpmnElementName == flowElement.BpmnElementName;
		}

		public override int GetHashCode() {
			return UId.GetHashCode();
		}

		public override string ToString() {
			return string.Format("Name = '{0}', UId = '{1}', BpmnElementName = '{2}'", Name, UId, BpmnElementName);
		}

		public virtual void WriteProperties(DataWriter dataWriter) {
			dataWriter.WriteValue(BpmnElementNamePropertyName, BpmnElementName, string.Empty);
			dataWriter.WriteValue(UIdPropertyName, UId, Guid.Empty);
			dataWriter.WriteValue(NamePropertyName, Name, string.Empty);
			dataWriter.WriteValue(IsUsedInEventSubProcessPropertyName, IsUsedInEventSubProcess, false);
			dataWriter.WriteValue(IgnoreErrorsPropertyName, IgnoreErrors, false);
			// The path key is written only when at least one path exists, so reading such an
			// element back never touches ParameterPathes.
			if (!ParameterPathes.IsNullOrEmpty()) {
				// Joins the paths with the same ';' character that FillParameterPaths splits on.
				string parameterPath = ParameterPathes.ConcatIfNotEmpty(
					ParameterPathPropertyValueDelimiter.ToString(CultureInfo.InvariantCulture));
				dataWriter.WriteValue(ParameterPathPropertyName, parameterPath, string.Empty);
			}
		}

		public virtual void ReadProperties(DataReader dataReader) {
			// Called once per property with the reader on it; names not listed below are ignored
			// and leave the element unchanged.
			string propertyName = dataReader.CurrentName;
			switch (propertyName) {
				case UIdPropertyName:
					UId = dataReader.GetGuidValue();
					break;
				case NamePropertyName:
					Name = dataReader.GetStringValue();
					break;
				case BpmnElementNamePropertyName:
					BpmnElementName = dataReader.GetStringValue();
					break;
				case ParameterPathPropertyName:
					string propertyValue = dataReader.GetStringValue();
					FillParameterPaths(propertyValue);
					break;
				case IsUsedInEventSubProcessPropertyName:
					IsUsedInEventSubProcess = dataReader.GetBoolValue();
					break;
				case IgnoreErrorsPropertyName:
					IgnoreErrors = dataReader.GetBoolValue();
					break;
			}
		}

		public virtual void Accept(FlowVisitor visitor, FlowElement previousFlowElement = null) {
			IEnumerable<FlowElement> items = OnVisited(this);
			// A root visit, with no previous element, reports this element as the predecessor of
			// the items it reached.
			previousFlowElement = previousFlowElement ?? this;
			visitor.Visit(items, previousFlowElement);
		}

		public virtual FlowElement Clone() {
			return new FlowElement(this);
		}

		#endregion
	}
}
