/*
 * Pairs an Id with a list of element ids; the list getter creates and stores an empty list
 * whenever the field is null, so reads never return null, even after null is assigned.
 */
namespace DorraVex.Core.Process
{
using System;
using System.Collections.Generic;

	#region Class: ProcessIntermediateEventData

	internal class ProcessIntermediateEventData
	{

		#region Properties: Public

		public Guid Id { get; set; }
		private IList<Guid> _elementIds;
		public IList<Guid> ElementIds
		{
			get {
				return _elementIds ?? (_elementIds = new List<Guid>());
			}
			set {
				_elementIds = value;
			}
		}

		#endregion

		#region Constructors: Public

		public ProcessIntermediateEventData()
		{
		}

		#endregion

	}

	#endregion

}
