/*
 * Holds a process record's identity, audit fields, schema element link, status and owner.
 * JsonIgnore leaves the raw PropertiesData bytes out of JSON serialization.
 */
using System;
using Newtonsoft.Json;

namespace DorraVex.Core.Process
{
	#region Class: BaseProcessData

	/// <summary>
	/// Represents the base process data.
	/// </summary>
	internal class BaseProcessData
	{

		#region Properties: Public

		public Guid Id { get; set; }

		public Guid CreatedById { get; set; }

		public DateTime CreatedOn { get; set; }

		public Guid ModifiedById { get; set; }

		public DateTime ModifiedOn { get; set; }

		public Guid SchemaElementUId { get; set; }

		public ProcessStatus Status { get; set; }

		public Guid OwnerId { get; set; }

		[JsonIgnore]
		public byte[] PropertiesData { get; set; }

		#endregion

	}

	#endregion

}
