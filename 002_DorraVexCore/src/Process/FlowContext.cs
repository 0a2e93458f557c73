/*
 * Serializable flow context that holds an Id, a new GUID for each instance, and multi-instance
 * execution data. WriteProperties writes the Id with Guid.Empty as its default value and the data
 * under "MIED". ReadProperties dispatches on the current property name and ignores other names.
 * Clone keeps the same Id but works on a cloned copy of the execution data.
 */
using System;
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	internal class FlowContext : FlowSchemaItem
	{
		#region Constants: Private

		private const string IdPropertyName = "Id";
		private const string MultiInstanceExecutionDataPropertyName = "MIED";

		#endregion

		#region Properties: Public

		public Guid Id { get; private set; } = Guid.NewGuid();

		public MultiInstanceExecutionData MultiInstanceExecutionData { get; set; } = new MultiInstanceExecutionData();

		#endregion

		#region Constructors: Private

		private FlowContext(FlowContext flowContext) {
			Id = flowContext.Id;
			// The execution data is cloned so that the copy and the original do not share one
			// instance.
			MultiInstanceExecutionData = flowContext.MultiInstanceExecutionData.Clone();
		}

		#endregion
		
		#region Constructors: Public

		public FlowContext() { }

		#endregion

		#region Methods: Protected

		protected override void WriteProperties(DataWriter dataWriter) {
			dataWriter.WriteValue(IdPropertyName, Id, Guid.Empty);
			MultiInstanceExecutionData.Write(dataWriter, MultiInstanceExecutionDataPropertyName);
		}

		protected override void ReadProperties(DataReader dataReader) {
			switch (dataReader.CurrentName) {
				case IdPropertyName:
					Id = dataReader.GetGuidValue();
					break;
				case MultiInstanceExecutionDataPropertyName:
					MultiInstanceExecutionData.Read(dataReader);
					break;
			}
		}

		#endregion

		#region Methods: Public

		public FlowContext Clone() {
			return new FlowContext(this);
		}

		#endregion
	}
}
