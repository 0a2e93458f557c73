namespace DorraVex.Tests.Common
{
	using System;
	using DorraVex.Core;
	using DorraVex.Core.Entities;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// The resource texts that DorraVex.Core and DorraVex.Common ship (Resources/DorraVex.Core.en-US.resx and
	/// Resources/DorraVex.Common.en-US.resx, copied to the host's output).
	/// </summary>
	[Collection("AppConnection")]
	public class CoreResourceTests
	{

		private readonly UserConnection _userConnection;

		public CoreResourceTests(PostgreSqlApp app) {
			app.AppConnection.InitializeWorkspace("Default");
			_userConnection = app.UserConnection;
		}

		[Fact]
		public void CreateDesignSchema_NamesSchemaAndCaptionWithPrefixes() {
			EntitySchemaManager manager = _userConnection.EntitySchemaManager;
			var item = manager.CreateDesignSchema(_userConnection, Guid.Empty, Guid.Empty, false);
			Assert.Matches("^" + manager.ItemName + "[0-9]+$", item.Name);
			Assert.Matches("^Entity [0-9]+$", item.Instance.Caption.Value);
		}

	}
}
