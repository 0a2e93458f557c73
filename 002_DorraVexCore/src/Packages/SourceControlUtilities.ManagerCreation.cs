namespace DorraVex.Core.Packages
{
	using DorraVex.Core.Factories;

	public static partial class SourceControlUtilities
	{

		#region Methods: Private

		/// <summary>
		/// Creates the manager over the source control client bound in <see cref="ClassFactory"/>.
		/// </summary>
		private static ISourceControlManager CreateSourceControlManagerInternal(UserConnection userConnection) {
			var client = ClassFactory.Get<ISourceControlClient>(
				new ConstructorArgument("userConnection", userConnection));
			return new SourceControlManager(client);
		}

		#endregion

	}

}
