namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Provides advanced start options.
	/// </summary>
	internal class StartProcessOptions{

		#region Constructors: Internal
		/// <summary>
		/// Parameter values may be null; no copy of the dictionary is taken.
		/// </summary>
		internal StartProcessOptions(bool showExecutionPage, IReadOnlyDictionary<string, string> parameterValues) {
			ShowExecutionPage = showExecutionPage;
			ParameterValues = parameterValues;
		}
		
		internal StartProcessOptions(bool showExecutionPage, IReadOnlyDictionary<string, string> parameterValues, bool useSerializableObjectJson) 
			: this(showExecutionPage, parameterValues) {
			UseSerializableObjectJson = useSerializableObjectJson;
		}

		#endregion

		#region Properties: Internal
		/// <summary>
		/// Gets a value indicating whether to show the execution page.
		/// </summary>
		internal bool ShowExecutionPage { get; }

		/// <summary>
		/// Gets parameter value collection.
		/// </summary>
		internal IReadOnlyDictionary<string, string> ParameterValues { get; }

		/// <summary>
		/// Gets a value indicating whether to serialize entity in options as json.
		/// </summary>
		internal bool UseSerializableObjectJson { get; }

		#endregion
	}

	internal class StartSignalOptions : StartElementOptions {

		/// <summary>
		/// Shows the execution page by default.
		/// </summary>
		public StartSignalOptions(Guid elementUId, Guid entityId) : this(elementUId, entityId, true) { }
		public StartSignalOptions(Guid elementUId, Guid entityId, bool showExecutionPage) : base(elementUId, showExecutionPage) {
			EntityId = entityId;
		}

		public Guid EntityId { get; private set; }
		/// <summary>
		/// Settable after construction, unlike the other options.
		/// </summary>
		public bool ForceExecuteInBackground { get; set; }
	}
}
