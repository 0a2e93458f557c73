/*
 * Declares boolean switches read from a .NET configuration section, one per attribute name, each
 * false when the attribute is absent. Each property reads and writes the base indexer by the same
 * string given in its ConfigurationProperty attribute. The class is marked obsolete.
 */
namespace DorraVex.Core.OperationLog
{
	using System;
	using System.Configuration;

	/// <summary>
	/// Represents configuration section for OperationLogger.
	/// </summary>
	/// <obsolete>Configuration properties transfered to the database.</obsolete>
	[Obsolete("Configuration properties transfered to the database.")]
	public class OperationLoggerConfigurationSection : ConfigurationSection
	{
		#region Properties: Public

		/// <summary>
		/// Gets or sets value signs that log Section "Users" was use.
		/// </summary>
		[ConfigurationProperty(@"useAdminUserLog", DefaultValue = false)]
		public bool UseAdminUserLog
		{
			get
			{
				// The indexer returns object, so the value is cast; an attribute missing from the
				// section yields the declared default, false.
				return (bool)this[@"useAdminUserLog"];
			}
			set
			{
				// Writing through the indexer fails when the section is read-only, as sections
				// loaded from configuration files are.
				this[@"useAdminUserLog"] = value;
			}
		}

		/// <summary>
		/// Gets or sets value signs that log of Section "Organizations" was use.
		/// </summary>
		[ConfigurationProperty(@"useAdminUnitAdminLog", DefaultValue = false)]
		public bool UseAdminUnitAdminLog
		{
			get
			{
				// This key must match the attribute name above exactly, or the getter and setter
				// would not address the declared property.
				return (bool)this[@"useAdminUnitAdminLog"];
			}
			set
			{
				this[@"useAdminUnitAdminLog"] = value;
			}
		}

		/// <summary>
		/// Gets or sets value signs that log of assign roles to users was use.
		/// </summary>
		[ConfigurationProperty(@"useAdminUserRoleLog", DefaultValue = false)]
		public bool UseAdminUserRoleLog
		{
			get
			{
				return (bool)this[@"useAdminUserRoleLog"];
			}
			set
			{
				this[@"useAdminUserRoleLog"] = value;
			}
		}
		
		/// <summary>
		/// This flag and the ones after it have no summary; each still maps one attribute name to a
		/// bool that defaults to false.
		/// </summary>
		[ConfigurationProperty(@"useAdminEntitySchemaLog", DefaultValue = false)]
		public bool UseAdminEntitySchemaLog
		{
			get
			{
				return (bool)this[@"useAdminEntitySchemaLog"];
			}
			set
			{
				this[@"useAdminEntitySchemaLog"] = value;
			}
		}
		
		[ConfigurationProperty(@"useAdminEntitySchemaOperationLog", DefaultValue = false)]
		public bool UseAdminEntitySchemaOperationLog
		{
			get
			{
				return (bool)this[@"useAdminEntitySchemaOperationLog"];
			}
			set
			{
				this[@"useAdminEntitySchemaOperationLog"] = value;
			}
		}
		
		/// <summary>
		/// Long names like this must be spelled the same in the attribute, the getter and the
		/// setter.
		/// </summary>
		[ConfigurationProperty(@"useAdminEntitySchemaExternalServiceLog", DefaultValue = false)]
		public bool UseAdminEntitySchemaExternalServiceLog
		{
			get
			{
				return (bool)this[@"useAdminEntitySchemaExternalServiceLog"];
			}
			set
			{
				this[@"useAdminEntitySchemaExternalServiceLog"] = value;
			}
		}
		
		[ConfigurationProperty(@"useAdminEntitySchemaRecordDefRightLog", DefaultValue = false)]
		public bool UseAdminEntitySchemaRecordDefRightLog
		{
			get
			{
				return (bool)this[@"useAdminEntitySchemaRecordDefRightLog"];
			}
			set
			{
				this[@"useAdminEntitySchemaRecordDefRightLog"] = value;
			}
		}
		
		[ConfigurationProperty(@"useAdminEntitySchemaColumnLog", DefaultValue = false)]
		public bool UseAdminEntitySchemaColumnLog
		{
			get
			{
				return (bool)this[@"useAdminEntitySchemaColumnLog"];
			}
			set
			{
				this[@"useAdminEntitySchemaColumnLog"] = value;
			}
		}
		
		/// <summary>
		/// A separate key from useAdminOperationAuditLog below; lookup is by whole name, not by
		/// prefix.
		/// </summary>
		[ConfigurationProperty(@"useAdminOperationLog", DefaultValue = false)]
		public bool UseAdminOperationLog
		{
			get
			{
				return (bool)this[@"useAdminOperationLog"];
			}
			set
			{
				this[@"useAdminOperationLog"] = value;
			}
		}
		
		[ConfigurationProperty(@"useAdminSettingsLog", DefaultValue = false)]
		public bool UseAdminSettingsLog
		{
			get
			{
				return (bool)this[@"useAdminSettingsLog"];
			}
			set
			{
				this[@"useAdminSettingsLog"] = value;
			}
		}

		[ConfigurationProperty(@"useAdminOperationAuditLog", DefaultValue = false)]
		public bool UseAdminOperationAuditLog
		{
			get
			{
				return (bool)this[@"useAdminOperationAuditLog"];
			}
			set
			{
				this[@"useAdminOperationAuditLog"] = value;
			}
		}

		[ConfigurationProperty(@"useAdminClientIPLog", DefaultValue = false)]
		public bool UseAdminClientIPLog
		{
			get
			{
				return (bool)this[@"useAdminClientIPLog"];
			}
			set
			{
				this[@"useAdminClientIPLog"] = value;
			}
		}

		/// <summary>
		/// Flags without Admin in the name, here and below, are keys of their own; nothing groups
		/// flags by prefix.
		/// </summary>
		[ConfigurationProperty(@"useUserAuthorizationLog", DefaultValue = false)]
		public bool UseUserAuthorizationLog
		{
			get
			{
				return (bool)this[@"useUserAuthorizationLog"];
			}
			set
			{
				this[@"useUserAuthorizationLog"] = value;
			}
		}

		[ConfigurationProperty(@"useUserSessionLog", DefaultValue = false)]
		public bool UseUserSessionLog
		{
			get
			{
				return (bool)this[@"useUserSessionLog"];
			}
			set
			{
				this[@"useUserSessionLog"] = value;
			}
		}

		[ConfigurationProperty(@"useDeniedOperationLog", DefaultValue = false)]
		public bool UseDeniedOperationLog
		{
			get
			{
				// Returns false when the section omits useDeniedOperationLog.
				return (bool)this[@"useDeniedOperationLog"];
			}
			set
			{
				this[@"useDeniedOperationLog"] = value;
			}
		}

		#endregion
	}
}
