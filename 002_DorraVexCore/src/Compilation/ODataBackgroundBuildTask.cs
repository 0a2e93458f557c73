/*
 * Runs an OData workspace build as a background task and can notify a contact of the outcome. Run
 * asks the workspace builder for the build, logs each non-warning compiler error on failure, and
 * picks a success or error message. The notification is sent from the finally block, so it also
 * goes out when the build throws. A user connection can be injected through SetUserConnection
 * before Run; otherwise the system connection is resolved on first use.
 */
namespace DorraVex.Core.Compilation
{
	using System;
	using System.CodeDom.Compiler;
	using DorraVex.Common;
	using DorraVex.Common.Messaging;
	using DorraVex.Core.DI;
	using DorraVex.Core.Reminding;
	using DorraVex.Core.Tasks;
	using global::Common.Logging;

	internal class ODataBackgroundBuildTask : IBackgroundTask<ODataBackgroundBuildSetting>, IUserConnectionRequired
	{
		private UserConnection _userConnection;
		private UserConnection UserConnection
		{
			// Falls back to the system user connection when SetUserConnection was not called; it
			// is resolved once and then cached.
			get => _userConnection ?? (_userConnection = CoreApiContainer.Resolve<SystemUserConnection>());
			set => _userConnection = value;
		}

		private IWorkspaceBuilder _workspaceBuilder;
		internal IWorkspaceBuilder WorkspaceBuilder
		{
			get => _workspaceBuilder ?? (_workspaceBuilder = CoreApiContainer.Resolve<IWorkspaceBuilder>());
			set => _workspaceBuilder = value;
		}

		private static readonly ILog _log = LogManager.GetLogger("ODataBackgroundBuildTask");

		/// <summary>
		/// Logs the summary message, then one line for each entry that is not a warning; warnings
		/// in the collection are skipped.
		/// </summary>
		private void WriteErrorLog(string message, CompilerErrorCollection compilerErrorCollection) {
			_log.Error(message);
			foreach (CompilerError compilerError in compilerErrorCollection) {
				if (!compilerError.IsWarning) {
					_log.ErrorFormat("ODataCompilationLog - ErrorNumber = {0}; ErrorText = {1}; FileName: {2}; Line = {3}; Column = {4};",
						compilerError.ErrorNumber, compilerError.ErrorText, compilerError.FileName, compilerError.Line, compilerError.Column);
				}
			}
		}

		public void Run(ODataBackgroundBuildSetting buildSettings) {
			// This check is outside the try, so a missing builder throws to the caller and no
			// notification is sent.
			ValidateUtilities.CheckDependencyNull(WorkspaceBuilder, nameof(WorkspaceBuilder));
			string successfulCompilationMessage = new LocalizableString("DorraVex.Core", "BuildOData.Message.CompilationSuccess");
			string failedCompilationMessage = new LocalizableString("DorraVex.Core", "BuildOData.Message.CompilationError");
			string finalMessage = successfulCompilationMessage;
			try
			{
				CompilerErrorCollection compilerErrorCollection = WorkspaceBuilder.BuildOData();
				if (compilerErrorCollection.HasErrors)
				{
					WriteErrorLog(failedCompilationMessage, compilerErrorCollection);
					finalMessage = failedCompilationMessage;
				} else
				{
					_log.Info(successfulCompilationMessage);
				}
			} catch (Exception e)
			{
				_log.Error(failedCompilationMessage, e);
				finalMessage = failedCompilationMessage;
			} finally
			{
				if (buildSettings.NeedSendNotification)
				{
					// An empty recipient id sends the notification to the contact of the
					// connection's current user.
					Guid recipientContactId = GuidUtilities.IsEmpty(buildSettings.RecipientContactId) ? UserConnection.CurrentUser.ContactId : buildSettings.RecipientContactId;
					MessageHubUtils.Publish(MessageHub.Instance, ODataBackgroundBuildNotification.BuildODataCompleted(UserConnection, finalMessage, recipientContactId));
				}
			}
		}

		public void SetUserConnection(UserConnection userConnection)
		{
			UserConnection = userConnection;
		}
	}
}
