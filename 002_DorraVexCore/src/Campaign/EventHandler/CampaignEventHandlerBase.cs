using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using DorraVex.Common;
using DorraVex.Core.DB;
using global::Common.Logging;

namespace DorraVex.Core.Campaign.EventHandler
{
	/// <summary>
	/// Represents a base class for campaign event handler.
	/// </summary>
	public abstract class CampaignEventHandlerBase
	{
		private ILog _logger;
		/// <summary>
		/// The leading space matters: GetUniqueName checks for a whitespace character before
		/// "copy".
		/// </summary>
		protected const string CopySuffix = " copy";
		protected const string CampaignEventHandlerBaseName = nameof(CampaignEventHandlerBase);

		protected ILog CampaignLogger =>
			_logger ?? (_logger = LogManager.GetLogger(CampaignConstants.CampaignLoggerName));

		/// <summary>
		/// Gets or sets user connection.
		/// </summary>
		public UserConnection UserConnection { get; set; }

		/// <summary>
		/// Gets or sets campaign schema.
		/// </summary>
		public CampaignSchema CampaignSchema { get; set; }

		/// <summary>
		/// Reads every Name in the table without locks. On failure it logs and returns an empty
		/// list, so the candidate name is used without any check.
		/// </summary>
		private IEnumerable<string> GetExistingNames(string schemaName) {
			var existingNames = new List<string>();
			try {
				var select = new Select(UserConnection).Column("Name").From(schemaName);
				HintsHelper.SpecifyNoLockHints(select, true);
				select.ExecuteReader((IDataReader reader) =>
					existingNames.Add(DBUtilities.GetColumnValue<string>(reader, "Name")));
			} catch (Exception exception) {
				string exceptionMessage = GetLczStringValue(CampaignEventHandlerBaseName,"GenerateUniqueNameException");
				CampaignLogger.ErrorFormat(exceptionMessage, exception, schemaName, CampaignSchema.EntityId);
			}
			return existingNames;
		}

		/// <summary>
		/// Adds the next number until the name is free. For example, if "Promo copy" and "Promo
		/// copy1" exist, index 0 gives "Promo copy2".
		/// </summary>
		private string GenerateUniqueName(string schemaName, string entityName, int index = 0) {
			IEnumerable<string> existingNames = GetExistingNames(schemaName);
			var generatedName = entityName;
			while (existingNames.Any(x => x == generatedName)) {
				index++;
				generatedName = entityName + index;
			}
			return generatedName;
		}

		/// <summary>
		/// Splits trailing digits into the index. For example, "Promo copy12" gives "Promo copy"
		/// and 12. Convert.ToInt32 throws on a digit run past int range.
		/// </summary>
		private string ParseName(string name, out int index) {
			index = 0;
			var digits = new Regex(@"(\d+)$");
			var matches = digits.Match(name);
			if (matches.Success) {
				index = Convert.ToInt32(matches.Value);
				name = name.Substring(0, name.Length - matches.Value.Length);
			}
			return name;
		}

		/// <summary>
		/// Gets a unique name for an object to check.
		/// </summary>
		/// <param name="nameToCheck">Object name to check.</param>
		/// <param name="schemaName">Schema name to check the object name.</param>
		/// <returns>Unique name for an object.</returns>
		protected virtual string GetUniqueName(string nameToCheck, string schemaName) {
			// Names that already end in " copy" or " copyN" keep their base, so copying "A copy3"
			// searches from index 3 and does not produce "A copy copy".
			var copy = new Regex(@"(\s)copy(\d)*$");
			var matches = copy.Match(nameToCheck);
			int index = 0;
			if (matches.Success) {
				nameToCheck = ParseName(nameToCheck, out index);
			} else {
				nameToCheck += CopySuffix;
			}
			return GenerateUniqueName(schemaName, nameToCheck, index);
		}

		/// <summary>
		/// Updates campaign item connected record info.
		/// </summary>
		/// <param name="itemId">Campaign item id to update.</param>
		/// <param name="schemaUId">Campaign item connected record SysSchemaUId.</param>
		/// <param name="recordId">Campaign item connected record id.</param>
		protected void UpdateCampaignItemConnectedRecordInfo(Guid itemId, Guid schemaUId, Guid? recordId) {
			var update = new Update(UserConnection, "CampaignItem")
				.Set("RecordId", Column.Parameter(recordId, "Guid"))
				.Set("SysSchemaUId", Column.Parameter(schemaUId))
				.Set("ModifiedOn", Column.Parameter(DateTime.UtcNow))
				.Set("ModifiedById", Column.Parameter(UserConnection.CurrentUser.ContactId))
				.Where("Id").IsEqual(Column.Parameter(itemId)) as Update;
			// Touches the row only when RecordId would actually change, so ModifiedOn and
			// ModifiedById are not bumped by an update that changes nothing.
			if (!recordId.HasValue)
			{
				update.And("RecordId").Not().IsNull();
			}
			else
			{
				// The IsNull branch is needed because SQL "RecordId <> value" is not true when
				// RecordId is null.
				update.And().OpenBlock("RecordId").IsNotEqual(Column.Parameter(recordId, "Guid"))
					.Or("RecordId").IsNull()
					.CloseBlock();
			}
			update.WithHints(new RowLockHint()).Execute();
		}

		/// <summary>
		/// Returns the result of getting local string resource value in the current culture for handler class by the key.
		/// </summary>
		/// <param name="className">String localization key.</param>
		/// <param name="lczStringName">Local string name.</param>
		/// <returns>String localization value.</returns>
		protected string GetLczStringValue(string className, string lczStringName)
		{
			string lczKey = string.Format("LocalizableStrings.{0}.Value", lczStringName);
			var lczResult = new LocalizableString(UserConnection.Workspace.ResourceStorage,
				className, lczKey);
			string lczStringValue = lczResult.Value;
			// Falls back to the default culture when the current culture has no value.
			if (lczStringValue == null)
			{
				lczStringValue = lczResult.GetCultureValue(GeneralResourceStorage.DefCulture, false);
			}
			return lczStringValue;
		}
	}
}
