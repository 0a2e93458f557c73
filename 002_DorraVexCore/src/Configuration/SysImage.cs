namespace DorraVex.Core.Configuration
{
	using System;
	using System.IO;

	#region Class: SysImage

	/// <summary>
	/// Stored image.
	/// </summary>
	public class SysImage : SysBaseEntity
	{

		#region Constructors: Public

		public SysImage(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysImage";
		}

		public SysImage(SysImage source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Name.
		/// </summary>
		public string Name {
			get => GetTypedColumnValue<string>("Name");
			set => SetColumnValue("Name", value);
		}

		/// <summary>
		/// MIME type.
		/// </summary>
		public string MimeType {
			get => GetTypedColumnValue<string>("MimeType");
			set => SetColumnValue("MimeType", value);
		}

		/// <summary>
		/// Image data.
		/// </summary>
		public Stream Data {
			get => GetStreamValue("Data");
			set => SetStreamValue("Data", value);
		}

		/// <summary>
		/// Preview of the image.
		/// </summary>
		public Stream PreviewData {
			get => GetStreamValue("PreviewData");
			set => SetStreamValue("PreviewData", value);
		}

		/// <summary>
		/// Whether the image is referenced.
		/// </summary>
		public bool HasRef {
			get => GetTypedColumnValue<bool>("HasRef");
			set => SetColumnValue("HasRef", value);
		}

		/// <summary>
		/// Date the image was uploaded.
		/// </summary>
		public DateTime UploadedOn {
			get => GetTypedColumnValue<DateTime>("UploadedOn");
			set => SetColumnValue("UploadedOn", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysImage(this);
		}

		#endregion

	}

	#endregion

}
