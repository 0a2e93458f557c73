namespace DorraVex.Core.Packages{
	using System.Diagnostics;

	/// <summary>
	/// Represents descriptor for source control authentication.
	/// </summary>
	[DebuggerDisplay("Name={SourceControlDescriptor.Name};Address={SourceControlDescriptor.Address};Login={Login}")]
	internal class SourceControlAuthDescriptor {
		#region Constructors: Public

		/// <summary>
		/// Initialize a new instance of the <see cref="SourceControlAuthDescriptor"/> class.
		/// </summary>
		/// <param name="sourceControlDescriptor">Source control descriptor.</param>
		/// <param name="login">Account login.</param>
		/// <param name="password">Account password.</param>
		public SourceControlAuthDescriptor(SourceControlDescriptor sourceControlDescriptor, string login,
			string password) {
			// The values are stored as given, without validation, so login and password may be
			// null or empty.
			Login = login;
			Password = password;
			// A null descriptor is accepted here, even though the debugger display reads its Name
			// and Address.
			SourceControlDescriptor = sourceControlDescriptor;
		}
		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets source control descriptor.
		/// </summary>
		public SourceControlDescriptor SourceControlDescriptor { get; private set; }

		/// <summary>
		/// Gets or sets account login.
		/// </summary>
		public string Login { get; internal set; }

		/// <summary>
		/// Gets or sets account password.
		/// </summary>
		public string Password { get; private set; }

		#endregion
	}
}
