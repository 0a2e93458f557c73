namespace DorraVex.Core.Process
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using DorraVex.Core.Entities;

    /// <summary>
    /// Represents conditional flow instance.
    /// </summary>
    public class ProcessConditionalFlow : ProcessFlowElement
    {

        #region Properties : Public

        /// <summary>
        /// Gets or sets dictionary key — Activity SchemaId(Guid), value - Array of result schemaIds.
        /// </summary>
        public Dictionary<Guid, Collection<Guid>> ProcessActivitiesSelectedResults { get; set; }

        /// <summary>
        /// Gets or sets the description of the logical relationship between the preceding process element (for example, activity) and other process elements (the next one).
        /// </summary>
        public ICollection<BranchingDecision> MatchBranchingDecisions { get; set; }

        #endregion

    }
}
