/*
 * Parallel join tagged "PG". Each arrival records the predecessor's UId in a token set, and the
 * flow continues only once every incoming sequence flow's source is in it, after which the set is
 * cleared. The set is stored as a collection of objects under "IF1"/"IF2", and ForceSaveState
 * reports whether Accept changed it since the last read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorraVex.Core.Process
{
    using DorraVex.Common;

    public class FlowParallelGateway : FlowElement
    {
        #region Constants: Private
        private const string FlowTokensPropertyName = "IF1";
        private const string FlowTokenPropertyName = "IF2";

        #endregion

        #region Fields: Private
        /// <summary>
        /// Set by Accept and reset by ReadProperties; exposed as ForceSaveState.
        /// </summary>
        private bool _stateChanged;
        /// <summary>
        /// A set, so repeated arrivals from the same source count once.
        /// </summary>
        private readonly HashSet<Guid> _flowTokens = new HashSet<Guid>();

        #endregion
        #region Constructors: Private

        private FlowParallelGateway(FlowParallelGateway flowParallelGateway)
			: base(flowParallelGateway)
		{
		}

        #endregion

        #region Constructors: Public

        public FlowParallelGateway(FlowSchema flowSchema)
			: base(flowSchema, "PG")
		{
		}

		#endregion

		#region Properties: Private

		private HashSet<Guid> FlowTokens => _flowTokens;

        internal override bool UseClonedInstance => true;

        internal override bool ForceSaveState => _stateChanged;
        #endregion

        #region Methods: Private
        /// <summary>
        /// Steps into the collection, reads every value of each item object until the current name
        /// is empty, then steps out of the item and finally out of the collection.
        /// </summary>
        private void ReadFlowTokens(DataReader dataReader)
        {
            dataReader.ReadInto();
            while (dataReader.ReadNextCollectionItem())
            {
                dataReader.ReadInto();
                do
                {
                    Guid flowToken = dataReader.GetGuidValue();
                    FlowTokens.Add(flowToken);
                    dataReader.Read();
                }
                while (StringUtilities.IsNotNullOrEmpty(dataReader.CurrentName));
                dataReader.ReadOut();
            }
            dataReader.ReadOut();
        }
        #endregion

        #region Methods: Public
        /// <inheritdoc />
        public override void WriteProperties(DataWriter dataWriter)
        {
            base.WriteProperties(dataWriter);
            dataWriter.WriteStartCollection(FlowTokensPropertyName);
            foreach (Guid flowToken in FlowTokens)
            {
                dataWriter.WriteStartObject();
                dataWriter.WriteValue(FlowTokenPropertyName, flowToken, Guid.Empty);
                dataWriter.WriteFinishObject();
            }
            dataWriter.WriteFinishCollection();
        }

        /// <inheritdoc />
        public override void ReadProperties(DataReader dataReader)
        {
            base.ReadProperties(dataReader);
            if (dataReader.CurrentName == FlowTokensPropertyName)
            {
                ReadFlowTokens(dataReader);
            }
            // Reset after loading, so freshly read tokens aren't reported as a change.
            _stateChanged = false;
        }

        public override void Accept(FlowVisitor visitor, FlowElement previousFlowElement)
        {
            if (previousFlowElement == null)
            {
                // A join needs to know which branch arrived, so a missing predecessor throws.
                throw new ArgumentNullOrEmptyException(nameof(previousFlowElement));
            }
            FlowTokens.Add(previousFlowElement.UId);
            _stateChanged = true;

            IEnumerable<SequenceFlow> incomingFlows = FlowSchema.FindSequenceFlowsByTargetUId(UId);
            // With incoming flows from A and B, an arrival from A leaves {A} and returns, and a
            // later arrival from B makes {A, B} and continues. With no incoming flows, it
            // continues at once.
            foreach (SequenceFlow flow in incomingFlows)
            {
                if (!FlowTokens.Contains(flow.SourceFlowElementUId))
                {
                    return;
                }
            }
            base.Accept(visitor, this);
            // Cleared only after base.Accept, so the next round starts empty; _stateChanged stays
            // true, so ForceSaveState still reports the cleared set.
            FlowTokens.Clear();
        }

        /// <inheritdoc />
        public override FlowElement Clone()
        {
            return new FlowParallelGateway(this);
        }
        #endregion
    }
}
