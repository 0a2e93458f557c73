using DorraVex.Common;
using Newtonsoft.Json.Linq;

namespace DorraVex.Core.Process
{
	#region Class: ProcessElementExtraData

	internal class ProcessElementExtraData : JsonElementData
	{
		#region Constructors: Public

		/// <summary>
		/// New instances record format version 1. Data loaded from bytes keeps whatever version it
		/// stored.
		/// </summary>
		public ProcessElementExtraData() {
			Version = 1;
		}

		public ProcessElementExtraData(byte[] bytes) : base(bytes) {
		}
		#endregion

		#region Constants: Private

		private const string VersionPropertyName = "Version";
		private const string UserTaskEntitySchemaNamePropertyName = "UserTaskEntitySchemaName";
		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets the version of the serialized data format.
		/// </summary>
		/// <value>
		/// Version of serialized data format.
		/// </value>
		public int Version {
			// Data without a Version property reads as 0, which sets it apart from data created by
			// the parameterless constructor.
			get => GetValue(VersionPropertyName, defValue: 0);
			private set => Add(VersionPropertyName, value);
		}

		/// <summary>
		/// Gets the User task entity schema name.
		/// </summary>
		/// <value>
		/// The User task entity schema name.
		/// </value>
		public string UserTaskEntitySchemaName {
			// Read-only here; returns an empty string when the property is absent.
			get => GetValue(UserTaskEntitySchemaNamePropertyName, defValue: string.Empty);
		}
		#endregion
	}
	#endregion
}
