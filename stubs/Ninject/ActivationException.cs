// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject
{
	using System;

	/// <summary>
	/// The exception thrown when an instance can not be activated.
	/// </summary>
	public class ActivationException : Exception
	{

		#region Constructors: Public

		public ActivationException(string message) : base(message) {
		}

		public ActivationException(string message, Exception innerException) : base(message, innerException) {
		}

		#endregion

	}
}
