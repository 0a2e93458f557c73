namespace DorraVex.Core.Profiles
{
	using System;
	using DorraVex.Common;

	#region Interface : IProfileSerializable

	/// <summary>
	/// Provides access to the profile data and serialization and deserialization methods.
	/// </summary>
	public interface IProfileSerializable
	{

		#region Properties : Public

		/// <summary>
		/// Provides access to the profile unique identifier.
		/// </summary>
		Guid UId { get; }
		#endregion

		#region Methods : Public

		/// <summary>
		/// Reads profile data.
		/// </summary>
		/// <param name="reader">Data reader.</param>
		void ReadProfileData(DataReader reader);
		/// <summary>
		/// Writes profile data.
		/// </summary>
		/// <param name="writer">Data writer.</param>
		void WriteProfileData(DataWriter writer);
		#endregion

	}

	#endregion

}
