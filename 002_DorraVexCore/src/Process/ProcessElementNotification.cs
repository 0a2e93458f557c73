using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	#region Class: ProcessElementNotification

	/// <summary>
	/// Represents the notification data of a process element.
	/// </summary>
	public class ProcessElementNotification : Dictionary<string, object>
	{
		#region Properties: Internal

		/// <summary>
		/// Gets or sets the execution data of the process element.
		/// </summary>
		internal string ExecutionData {
			// Stored as UTF-8 bytes, not as a string. A null value is stored as null and reads
			// back as null.
			get => ConvertToString("ExecutionData");
			set => this["ExecutionData"] = GetBytes(value);
		}

		/// <summary>
		/// Gets or sets the extra data of the process element.
		/// </summary>
		internal ProcessElementExtraData ExtraData {
			get {
				// The indexer throws KeyNotFoundException if ExtraData was never set, unlike the
				// typed getters, which return defaults. ConvertToString behaves the same way.
				byte[] bytes = this["ExtraData"] as byte[];
				if (bytes == null) {
					return null;
				}
				// Each read builds a new object from the stored bytes. Changes to the returned
				// instance are kept only after it is assigned back.
				return new ProcessElementExtraData(bytes);
			}
			set => this["ExtraData"] = value?.GetBytes();
		}
		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		public Guid Id {
			// The dictionary key is the property name supplied by CallerMemberName. An absent key
			// reads as Guid.Empty.
			get => GetValue<Guid>();
			set => SetValue(value);
		}

		/// <summary>
		/// Gets or sets the contact identifier.
		/// </summary>
		public Guid ContactId {
			get => GetValue<Guid>();
			set => SetValue(value);
		}

		/// <summary>
		/// Gets or sets the previous contact identifier.
		/// </summary>
		public Guid OldContactId {
			get => GetValue<Guid>();
			set => SetValue(value);
		}

		/// <summary>
		/// Gets or sets the identifier of the element schema.
		/// </summary>
		public Guid ElementSchemaUId {
			get => GetValue<Guid>();
			set => SetValue(value);
		}

		/// <summary>
		/// Gets or sets the identifier of the process schema.
		/// </summary>
		public Guid ProcessSchemaUId {
			get => GetValue<Guid>();
			set => SetValue(value);
		}

		/// <summary>
		/// Gets or sets the identifier of the process data record.
		/// </summary>
		public Guid SysProcessDataId {
			get => GetValue<Guid>();
			set => SetValue(value);
		}

		/// <summary>
		/// Gets or sets the title, limited to 500 characters.
		/// </summary>
		public string Title {
			get => GetValue<string>();
			// Truncated on write, so the stored Title never exceeds 500 characters.
			set => SetValue(value != null ? StringUtilities.Truncate(value, 500) : null);
		}

		/// <summary>
		/// Gets or sets the subject.
		/// </summary>
		public string Subject {
			get => GetValue<string>();
			set => SetValue(value);
		}

		/// <summary>
		/// Gets or sets the manager name.
		/// </summary>
		public string ManagerName {
			get => GetValue<string>();
			set => SetValue(value);
		}

		/// <summary>
		/// Gets or sets the start date.
		/// </summary>
		public DateTime StartDate {
			get => GetValue<DateTime>();
			set => SetValue(value);
		}

		/// <summary>
		/// Gets or sets the group identifier.
		/// </summary>
		public Guid GroupId {
			get => GetValue<Guid>();
			set => SetValue(value);
		}

		/// <summary>
		/// Gets or sets the previous group identifier.
		/// </summary>
		public Guid OldGroupId {
			get => GetValue<Guid>();
			set => SetValue(value);
		}

		/// <summary>
		/// Gets or sets the assignment group type.
		/// </summary>
		public UserTaskAssignmentGroupType GroupType {
			get => GetValue<UserTaskAssignmentGroupType>();
			// Writes under the same key that CallerMemberName would supply, so GetValue finds it.
			set => this["GroupType"] = value;
		}
		#endregion

		#region Methods: Private

		private static byte[] GetBytes(string value) {
			if (value != null) {
				return Encoding.UTF8.GetBytes(value);
			}
			return null;
		}

		private void SetValue<TValue>(TValue value, [CallerMemberName] string propertyName = null) {
			this[propertyName] = value;
		}

		private T GetValue<T>([CallerMemberName] string propertyName = null) {
			if (TryGetValue(propertyName, out object value)) {
				// An unboxing cast: a stored value of another type throws InvalidCastException.
				return (T)value;
			}
			return default(T);
		}

		private string ConvertToString(string propertyName) {
			byte[] bytes = this[propertyName] as byte[];
			if (bytes == null) {
				return null;
			}
			return BytesToStringUtilities.ToString(bytes, Encoding.UTF8);
		}
		#endregion
	}

	#endregion
}
