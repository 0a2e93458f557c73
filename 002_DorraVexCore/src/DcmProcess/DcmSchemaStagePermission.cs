/*
 * Keeps a list of GUIDs and stores it as a single comma-separated string value, so two ids A and B
 * are stored as "A,B". Reading clears the list and parses the string back; writing joins the list
 * again.
 */
namespace DorraVex.Core.DcmProcess
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Common;

	/// <summary>
	/// Represents permissions for dcm schema stages.
	/// </summary>
	public class DcmSchemaStagePermission : MetaItem
	{
		#region Constants: Private

		private const string PermissionsPropertyName = "Permissions";
		private const string _idSeparator = ",";

		#endregion

		#region Properties: Protected

		protected List<Guid> Permissions { get; set; } = new List<Guid>();

		#endregion

		#region Constructors: Private

		private DcmSchemaStagePermission(DcmSchemaStagePermission source) : base(source) {
			Permissions = new List<Guid>(source.Permissions);
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the DcmSchemaStagePermission class.
		/// </summary>
		public DcmSchemaStagePermission() {}

		public DcmSchemaStagePermission(string rolesString) {
			var permissions = ParseRolesString(rolesString);
			Permissions.AddRange(permissions);
		}

		#endregion

		#region Methods: Private

		private IEnumerable<Guid> ParseRolesString(string rolesString) {
			if (!string.IsNullOrEmpty(rolesString)) {
				// Each comma-separated part must be a GUID string, or new Guid throws
				// FormatException when AddRange enumerates the deferred query; null or empty input
				// gives no ids.
				return rolesString.Split(_idSeparator.ToArray())
					.Select(id => new Guid(id));
			}
			return new List<Guid>();
		}
		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			if (reader.CurrentName != PermissionsPropertyName) {
				return;
			}
			// Clearing first makes a read replace the current ids rather than add to them.
			Permissions.Clear();
			var permissionsString = reader.GetStringValue();
			if (StringUtilities.IsNullOrEmpty(permissionsString)) return;
			var roles = ParseRolesString(permissionsString);
			Permissions.AddRange(roles);
		}
		#endregion

		#region Methods: Public

		public override void ReadMetaData(DataReader reader) {
			// Applies only the value at the current position and does not loop over further
			// values, so the caller must already be on Permissions.
			if (reader.CurrentName == PermissionsPropertyName) {
				ApplyMetaDataValue(reader);
			}
			CompleteApplyingMetaDataValues();
		}

		public override void WriteMetaData(DataWriter writer) {
			var rolesString = string.Join(_idSeparator, Permissions
				.Select(stageUId => stageUId.ToString()));
			// An empty list joins to an empty string, which equals the default, so nothing is
			// written.
			writer.WriteValue(PermissionsPropertyName, rolesString, string.Empty);
		}

		public override object Clone() {
			return new DcmSchemaStagePermission(this);
		}

		public List<Guid> GetPermissions() {
			// Returns the held list itself, so changes made by the caller change this object.
			return Permissions;
		}

		#endregion
	}
}
