/*
 * Carries a source instance and an executing instance of one flow element type.
 */
namespace DorraVex.Core.Process
{
	using System;

	internal class PrepareForReExecuteEventArgs<TProcessElement> : EventArgs
		where TProcessElement : ProcessFlowElement
	{

		public TProcessElement SourceInstance { get; set; }

		public TProcessElement ExecutingInstance { get; set; }

	}
}
