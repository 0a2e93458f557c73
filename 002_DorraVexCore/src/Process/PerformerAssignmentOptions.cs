/*
 * Holds a task performer assignment: its type, performer, group, group type and culture. It reads
 * these values from a DataReader object and writes them to a DataWriter as a named object.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Globalization;
	using DorraVex.Common;

	public class PerformerAssignmentOptions
	{
		public AssignmentType AssignmentType { get; set; }

		public Guid PerformerId { get; set; }

		public Guid GroupId { get; set; }

		public UserTaskAssignmentGroupType GroupType { get; set; }

		public CultureInfo Culture { get; set; }

		/// <summary>
		/// Unknown property names are ignored, so those values keep their defaults.
		/// </summary>
		private void ApplyPropertiesData(string propertyName, DataReader reader) {
			switch (propertyName) {
				case nameof(AssignmentType):
					AssignmentType = reader.GetEnumValue<AssignmentType>();
					break;
				case nameof(PerformerId):
					PerformerId = reader.GetGuidValue();
					break;
				case nameof(GroupId):
					GroupId = reader.GetGuidValue();
					break;
				case nameof(GroupType):
					GroupType = reader.GetEnumValue<UserTaskAssignmentGroupType>();
					break;
				case nameof(Culture):
					string cultureName = reader.GetStringValue();
					// The culture name read here is the one WritePropertiesData stores; it writes
					// an empty string when Culture is null.
					Culture = CultureInfo.GetCultureInfo(cultureName);
					break;
			}
		}

		/// <summary>
		/// Applies property names until a null or whitespace name ends the object, then calls
		/// ReadOut. Properties not present keep their defaults.
		/// </summary>
		internal static PerformerAssignmentOptions ReadPropertiesData(DataReader reader) {
			var values = new PerformerAssignmentOptions();
			for (string propertyName = reader.ReadInto();
				StringUtilities.IsNotNullOrWhiteSpace(propertyName);
				propertyName = reader.Read()) {
				values.ApplyPropertiesData(propertyName, reader);
			}
			reader.ReadOut();
			return values;
		}

		/// <summary>
		/// Each value is written together with its default: None, Guid.Empty or an empty string. A
		/// null Culture is written as an empty name.
		/// </summary>
		internal void WritePropertiesData(DataWriter writer, string propertyName) {
			writer.WriteStartObject(propertyName);
			writer.WriteValue(nameof(AssignmentType), AssignmentType, AssignmentType.None);
			writer.WriteValue(nameof(PerformerId), PerformerId, Guid.Empty);
			writer.WriteValue(nameof(GroupId), GroupId, Guid.Empty);
			writer.WriteValue(nameof(GroupType), GroupType, UserTaskAssignmentGroupType.None);
			writer.WriteValue(nameof(Culture), Culture?.Name ?? string.Empty, string.Empty);
			writer.WriteFinishObject();
		}
	}
}
