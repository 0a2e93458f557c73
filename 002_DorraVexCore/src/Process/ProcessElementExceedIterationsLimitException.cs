using System;
using System.Runtime.Serialization;
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	/// <summary>
	/// Represents the exception that occurs when the limit loop condition of a workflow circuit is reached.
	/// </summary>
	[Serializable]
	public class ProcessElementExceedIterationsLimitException : InvalidObjectStateException
	{

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessElementExceedIterationsLimitException"/> class.
		/// </summary>
		/// <param name="info">object that stores the information from which the exception is generated.
		/// </param>
		/// <param name="context">Destination and source of information.</param>
		protected ProcessElementExceedIterationsLimitException(SerializationInfo info, StreamingContext context) :
			base(info, context) {
			// These keys must match the ones written in GetObjectData. A missing key makes
			// deserialization throw.
			ElementName = info.GetString("ElementName");
			OwnerName = info.GetString("OwnerName");
			IterationsLimit = info.GetInt32("IterationsLimit");
		}
		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessElementExceedIterationsLimitException"/> class.
		/// </summary>
		/// <param name="ownerName">Process name.</param>
		/// <param name="elementName">Workflow element name.</param>
		/// <param name="limit">The limit of the number of iterations</param>
		public ProcessElementExceedIterationsLimitException(string ownerName, string elementName, int limit) :
			base(new LocalizableString("DorraVex.Core"
					, $"{nameof(ProcessSchemaFlowElement)}.Exception.MaxLoopCountIsReached").Format(ownerName
					, elementName)) {
			// The limit is stored for callers but is not part of the formatted message, which
			// receives only the owner and element names.
			ElementName = elementName;
			OwnerName = ownerName;
			IterationsLimit = limit;
		}
		#endregion

		#region Properties: Public

		/// <summary>
		/// Workflow element name.
		/// </summary>
		public string ElementName { get; }

		/// <summary>
		/// Record owner name.
		/// </summary>
		public string OwnerName { get; }

		/// <summary>
		/// The limit of the number of iterations.
		/// </summary>
		public int IterationsLimit { get; }
		#endregion

		#region Methods: Public

		/// <summary>
		/// Serializes the data in the exception object.
		/// </summary>
		/// <param name="info">Information about the serialized object.</param>
		/// <param name="context">Destination and source of information, for example, <see cref="StreamingContext"/>.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			// Base data goes first, then the three extra values under the keys read by the
			// protected constructor.
			base.GetObjectData(info, context);
			info.AddValue("ElementName", ElementName);
			info.AddValue("OwnerName", OwnerName);
			info.AddValue("IterationsLimit", IterationsLimit);
		}
		#endregion

	}
}
