namespace DorraVex.Core.Packages{
	using System;
	using System.Diagnostics;
	using DorraVex.Common;

	/// <summary>
	/// Represents descriptor for source control.
	/// </summary>
	[DebuggerDisplay("Name={Name};Address={Address}")]
	internal class SourceControlDescriptor {
		#region Constructors: Public

		/// <summary>
		/// Initialize a new instance of the <see cref="SourceControlDescriptor"/> class.
		/// </summary>
		/// <param name="id">Source control id.</param>
		/// <param name="name">Source control name.</param>
		/// <param name="address">Source control address.</param>
		/// <param name="isActive">Source control availability in version control system of application.</param>
		/// <exception cref="InvalidNameException"/>
		public SourceControlDescriptor(Guid id, string name, Uri address, bool isActive) {
			// The name must pass the identifier check before any field is set, so an instance with
			// an invalid name is never created.
			if (!StringUtilities.IsValidIdentifier(name)) {
				throw new InvalidNameException();
			}
			Id = id;
			Name = name;
			Address = address;
			IsActive = isActive;
		}

		/// <summary>
		/// Initialize a new instance of the <see cref="SourceControlDescriptor"/> class.
		/// </summary>
		/// <param name="id">Source control id.</param>
		/// <param name="name">Source control name.</param>
		/// <param name="address">Source control address.</param>
		/// <param name="isActive">Source control availability in version control system of application.</param>
		/// <exception cref="InvalidNameException"/>
		public SourceControlDescriptor(Guid id, string name, string address, bool isActive)
			: this(id, name, new Uri(address, UriKind.Absolute), isActive){
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets source control id.
		/// </summary>
		public Guid Id { get; private set; }

		/// <summary>
		/// Gets source control name.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Gets source control address.
		/// </summary>
		public Uri Address { get; private set; }

		/// <summary>
		/// Gets the value indicating whether the current source control is active in version control system
		/// of application.
		/// </summary>
		public bool IsActive { get; private set; }

		#endregion
	}
}
