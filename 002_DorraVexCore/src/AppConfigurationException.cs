/*
 * Defines an ApplicationException subclass whose only constructor passes a message to the base.
 */
namespace DorraVex.Core
{
	using System;

	public class AppConfigurationException : ApplicationException
	{
		#region Constructors: Public

		public AppConfigurationException(string message) : base(message) {			
		}

		#endregion
	}
}
