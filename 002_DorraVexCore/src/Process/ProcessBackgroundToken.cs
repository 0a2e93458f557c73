/*
 * Holds a background token's id, name and flow context id, and converts them to and from the
 * shared reader/writer property format under short keys.
 */
namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Common;

	internal class ProcessBackgroundToken
	{
		#region Constants: Private

		/// <summary>
		/// These keys are the property names in the stored data, so reading and writing must use
		/// the same ones.
		/// </summary>
		private const string IdPropertyName = "JF1";
		private const string NamePropertyName = "JF2";
		private const string FlowContextIdPropertyName = "JF3";

		#endregion

		#region Properties: Public

		/// <summary>
		/// A new token gets a fresh id; reading stored data replaces it.
		/// </summary>
		public Guid Id { get; private set; } = Guid.NewGuid();

		public Guid FlowContextId { get; set; }

		public string Name { get; set; }

		#endregion

		#region Methods: Internal

		internal void ReadPropertiesData(Common.DataReader reader)
		{
			reader.ReadInto();
			// Unknown names are ignored; the loop ends when the current name becomes null or
			// empty.
			do {
				switch (reader.CurrentName) {
					case IdPropertyName:
						Id = reader.GetGuidValue();
						break;
					case NamePropertyName:
						Name = reader.GetStringValue();
						break;
					case FlowContextIdPropertyName:
						FlowContextId = reader.GetGuidValue();
						break;
				}
				reader.Read();
			} while (StringUtilities.IsNotNullOrEmpty(reader.CurrentName));
			reader.ReadOut();
		}

		internal void WritePropertiesData(Common.DataWriter writer)
		{
			writer.WriteStartObject();
			writer.WriteValue(IdPropertyName, Id, Guid.Empty);
			writer.WriteValue(NamePropertyName, Name, null);
			writer.WriteValue(FlowContextIdPropertyName, FlowContextId, Guid.Empty);
			writer.WriteFinishObject();
		}

		#endregion
	}
}
