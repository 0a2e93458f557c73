/*
 * Fills a caller-supplied collection with the element types that a process schema's mixed element
 * collection can hold: sequence and conditional flows, four gateway kinds, start, intermediate,
 * end, terminate and boundary events, script, user and formula tasks, data objects, embedded
 * subprocesses, web services, and placeholder types for unsupported elements.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core.Configuration;

	#region Class: ProcessSchemaFlowElementTypesProvider

	public class ProcessSchemaFlowElementTypesProvider
	{

		#region Methods: Public

		/// <summary>
		/// Only appends to itemTypes and never clears or checks it, so entries already present
		/// stay, and a second call on a collection that allows duplicates repeats every type; the
		/// workspace argument is not read.
		/// </summary>
		public static void GetMixedCollectionItemTypes(SysWorkspace workspace, ICollection<Type> itemTypes) {
			itemTypes.Add(typeof(ProcessSchemaSequenceFlow));
			itemTypes.Add(typeof(ProcessSchemaEventBasedGateway));
			itemTypes.Add(typeof(ProcessSchemaExclusiveGateway));
			itemTypes.Add(typeof(ProcessSchemaInclusiveGateway));
			itemTypes.Add(typeof(ProcessSchemaParallelGateway));
			itemTypes.Add(typeof(ProcessSchemaEndEvent));
			itemTypes.Add(typeof(ProcessSchemaTerminateEvent));
			itemTypes.Add(typeof(ProcessSchemaIntermediateThrowMessageEvent));
			itemTypes.Add(typeof(ProcessSchemaIntermediateThrowSignalEvent));
			itemTypes.Add(typeof(ProcessSchemaDataObject));
			itemTypes.Add(typeof(ProcessSchemaScriptTask));
			itemTypes.Add(typeof(ProcessSchemaUserTask));
			itemTypes.Add(typeof(ProcessSchemaEmbeddedSubProcess));
			itemTypes.Add(typeof(ProcessSchemaIntermediateCatchSignalEvent));
			itemTypes.Add(typeof(ProcessSchemaStartMessageEvent));
			itemTypes.Add(typeof(ProcessSchemaStartSignalEvent));
			itemTypes.Add(typeof(ProcessSchemaStartTimerEvent));
			itemTypes.Add(typeof(ProcessSchemaIntermediateCatchMessageEvent));
			itemTypes.Add(typeof(ProcessSchemaFormulaTask));
			itemTypes.Add(typeof(ProcessSchemaConditionalFlow));
			// The one type here outside the ProcessSchema family; it is registered the same way as
			// the others.
			itemTypes.Add(typeof(DcmProcess.DcmSchemaElement));
			itemTypes.Add(typeof(ProcessSchemaWebService));
			// The unsupported-element placeholders are listed alongside the supported types, so
			// they are also accepted as members of the mixed collection.
			itemTypes.Add(typeof(ProcessSchemaUnsupportedElement));
			itemTypes.Add(typeof(ProcessSchemaUnsupportedTerminateEvent));
			itemTypes.Add(typeof(ProcessSchemaBoundaryEvent));
		}


		#endregion
	}
	#endregion
}
