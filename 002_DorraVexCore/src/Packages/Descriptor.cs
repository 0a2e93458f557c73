/*
 * Abstract base for package items. It holds an identity, a checksum, a modification time and a
 * storage state, and the Is* flags are derived from that state. The Name setter checks the value
 * with CheckNameIsValidIdentifier and throws InvalidNameException on failure. The first accepted
 * name is also kept as OldName, which lets IsRenamed detect a later change.
 */
using DorraVex.Common;
using System;
using System.Diagnostics;
using Common.Logging;

namespace DorraVex.Core.Packages
{
	[Serializable]
	[DebuggerDisplay("Name={Name};State={State}")]
	public abstract class Descriptor
	{
		private string _name;
		private DateTime _modifiedOnUtc;
		private PackageStorageObjectState _state;

		[NonSerialized]
		private readonly ILog _log = LogManager.GetLogger<Descriptor>();

		public abstract PackageStorageObjectType Type { get; }

		protected Descriptor() { }
		protected Descriptor(Guid uid, string name) {
			UId = uid;
			Name = name;
		}

		internal bool IsConflicted => State == PackageStorageObjectState.Conflicted;

		internal bool IsModifiedOrConflicted => IsModified || IsConflicted;

		public virtual string Name {
			get => _name;
			set {
				if (!CheckNameIsValidIdentifier(value)) {
					throw new InvalidNameException(string.Format(new LocalizableString("DorraVex.Core", "MetaItem.Exception.NameIsNotValidIdentifier"), value));
				}

				_name = value;
				// OldName is filled only while it is null or empty, so it keeps the first name.
				// Example: naming 'A' then 'B' leaves OldName 'A', and IsRenamed becomes true.
				if (string.IsNullOrEmpty(OldName)) {
					OldName = _name;
				}
			}
		}

		public string OldName { get; set; }

		public Guid UId { get; set; }

		public Package Package { get; set; }

		public string Checksum { get; set; }

		public DateTime ModifiedOnUtc
		{
			get => _modifiedOnUtc;
			set {
				_modifiedOnUtc = DateTimeUtilities.GetDateTimeTillSeconds(value);
			}
		}

		public PackageStorageObjectState State
		{
			get => _state;
			set {
				_state = value;
			}
		}
		public bool IsNew => State == PackageStorageObjectState.New;

		/// <summary>
		/// Any state other than Default counts as changed, including New and Removed.
		/// </summary>
		public bool IsChanged => State != PackageStorageObjectState.Default;

		public bool IsRenamed => !string.IsNullOrEmpty(OldName) && (OldName != Name);

		public bool IsLocked { get; set; }

		public bool IsModified => IsNew || (State == PackageStorageObjectState.Modified);

		public bool IsModifiedByUser { get; set; }

		public bool IsDeleted => State == PackageStorageObjectState.Removed;

		/// <summary>
		/// Virtual, so a subclass can replace the identifier rule that the Name setter enforces.
		/// </summary>
		internal virtual bool CheckNameIsValidIdentifier(string name) {
			return StringUtilities.IsValidIdentifier(name);
		}
	}
}
