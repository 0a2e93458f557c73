namespace DorraVex.Core.Configuration
{
	using System;
	using System.IO;

	#region Class: SysProfileData

	/// <summary>
	/// Profile data of an object kept for a contact.
	/// </summary>
	public class SysProfileData : SysBaseEntity
	{

		#region Fields: Private

		private Contact _contact;

		#endregion

		#region Constructors: Public

		public SysProfileData(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysProfileData";
		}

		public SysProfileData(SysProfileData source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the contact.
		/// </summary>
		public Guid ContactId {
			get => GetTypedColumnValue<Guid>("ContactId");
			set {
				SetColumnValue("ContactId", value);
				_contact = null;
			}
		}

		/// <summary>
		/// Contact.
		/// </summary>
		public Contact Contact {
			get => _contact ?? (_contact = LookupColumnEntities.GetEntity("Contact") as Contact);
		}

		/// <summary>
		/// Identifier of the object.
		/// </summary>
		public Guid ObjectId {
			get => GetTypedColumnValue<Guid>("ObjectId");
			set => SetColumnValue("ObjectId", value);
		}

		/// <summary>
		/// Key.
		/// </summary>
		public string Key {
			get => GetTypedColumnValue<string>("Key");
			set => SetColumnValue("Key", value);
		}

		/// <summary>
		/// Profile data.
		/// </summary>
		public Stream ObjectData {
			get => GetStreamValue("ObjectData");
			set => SetStreamValue("ObjectData", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysProfileData(this);
		}

		#endregion

	}

	#endregion

}
