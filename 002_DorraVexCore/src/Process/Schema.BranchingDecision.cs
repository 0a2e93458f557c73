namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;

	public class BranchingDecision : MetaItem, IEquatable<BranchingDecision>
	{

		#region Constructors: Public

		public BranchingDecision() {
		}

		/// <summary>
		/// Caption is copied by reference, so the copy shares the LocalizableString with the
		/// source.
		/// </summary>
		public BranchingDecision(BranchingDecision cv) : base(cv) {
			Caption = cv.Caption;
			DefChecked = cv.DefChecked;
		}
		#endregion

		#region Constants: Private

		/// <summary>
		/// Serialized key for DefChecked; must match between reading and writing.
		/// </summary>
		private const string DefCheckedPropertyName = "HG";

		#endregion

		#region Fields: Private

		private LocalizableString _caption;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Name of the function that should be executed depending on the decision made.
		/// </summary>
		public LocalizableString Caption {
			get {
				// Never returns null; an empty caption is created on first read.
				return _caption ?? (_caption = new LocalizableString());
			}
			set {
				_caption = value;
			}
		}
		
		/// <summary>
		/// Set to true if it's a decision option that's chosen by default.
		/// </summary>
		public bool DefChecked { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Populates the element with metadata values from the specified data reader.
		/// </summary>
		/// <param name="reader">Data reader.</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			if (reader.CurrentName == DefCheckedPropertyName) {
				DefChecked = reader.GetBoolValue();
			}
		}

		protected internal virtual void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName,
			string resourceGroupName) {
			// Resource group becomes "group.Name", or just Name when the group is empty.
			Caption.SetResourceInfo(storage, resourceManagerName, StringUtilities
				.ConcatIfNotEmpty(resourceGroupName, Name, "."));
		}

		protected internal virtual void GetLocalizableValues(ICollection<LocalizableValue> values) {
			values.Add(Caption);
		}

		protected internal virtual void LoadLocalizableValues() {
			Caption.LoadCultureValues();
		}

		#endregion

		#region Methods: Public

		public static bool operator ==(BranchingDecision cv1, BranchingDecision cv2) {
			// Null cases go to object.Equals, so two nulls are equal and one null is not.
			if (cv1 is null || cv2 is null) {
				return Equals(cv1, cv2);
			}
			return cv1.Equals(cv2);
		}

		public static bool operator !=(BranchingDecision cv1, BranchingDecision cv2) {
			if (cv1 is null || cv2 is null) {
				return !Equals(cv1, cv2);
			}
			return !cv1.Equals(cv2);
		}

		#endregion

		#region Methods: Public

		public override bool Equals(object obj) {
			if (obj == null) {
				// obj is null here, so the base compares against null and returns false.
				return base.Equals(obj);
			}
			var condition = obj as BranchingDecision;
			if (condition == null) {
				return false;
			}
			return Equals(condition);
		}

		public override int GetHashCode() {
			// Hash uses only UId, matching Equals, so decisions with the same UId collide and
			// compare equal.
			return UId.GetHashCode();
		}

		public override object Clone() {
			return new BranchingDecision(this);
		}

		/// <summary>
		/// Exports the element to the data writer.
		/// </summary>
		/// <param name="writer">Data writer.</param>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(DefCheckedPropertyName, DefChecked, false);
		}

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <param name="other">An object to compare with this object.</param>
		/// <returns>True if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.</returns>
		public bool Equals(BranchingDecision other) {
			if (other == null) {
				return false;
			}
			// Identity is UId only; caption and DefChecked are ignored.
			return UId == other.UId;
		}
		#endregion

	}

}
