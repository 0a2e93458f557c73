/*
 * Flow element that, when visited, removes named elements from the visitor's queue before the
 * normal visit. Names are kept in a HashSet, so duplicates collapse. They are written as a
 * collection under "JA1", and ReadProperties reads it back by entering the collection, adding each
 * string, then leaving it.
 */
using System.Collections.Generic;
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	public class FlowCancellationToken : FlowElement
	{

		#region Constants: Private

		private const string ElementsToCancelPropertyName = "JA1";

		#endregion

		#region Constructors: Public

		public FlowCancellationToken(FlowSchema flowSchema)
			: this(flowSchema, "FCT") { }

		public FlowCancellationToken(FlowSchema flowSchema, string bpmnElementName)
			: base(flowSchema, bpmnElementName) {
			// The set is created once and the property has only a getter, so its contents can
			// change but the reference cannot.
			ElementsToCancel = new HashSet<string>();
		}

		#endregion

		#region Properties: Public

		public HashSet<string> ElementsToCancel { get; }

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override void WriteProperties(DataWriter dataWriter) {
			base.WriteProperties(dataWriter);
			dataWriter.WriteStartCollection(ElementsToCancelPropertyName);
			foreach (string elementNameToCancel in ElementsToCancel) {
				dataWriter.WriteValue(elementNameToCancel);
			}
			dataWriter.WriteFinishCollection();
		}

		/// <inheritdoc />
		public override void ReadProperties(DataReader dataReader) {
			base.ReadProperties(dataReader);
			if (dataReader.CurrentName == ElementsToCancelPropertyName) {
				dataReader.ReadInto();
				while (dataReader.ReadNextCollectionItem()) {
					string name = dataReader.GetStringValue();
					ElementsToCancel.Add(name);
				}
				dataReader.ReadOut();
			}
		}

		/// <inheritdoc />
		public override void Accept(FlowVisitor visitor, FlowElement previousFlowElement = null) {
			// Removal happens before base.Accept, so the cancelled elements are out of the queue
			// before visiting goes on.
			foreach (string elementNameToCancel in ElementsToCancel) {
				visitor.RemoveFromQueue(elementNameToCancel);
			}
			base.Accept(visitor, previousFlowElement);
		}
		
		#endregion

	}
}
