namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.ObjectModel;
	using DorraVex.Common;

	#region Class: ResultMessageCollection

	/// <summary>
	/// Messages of an operation result.
	/// </summary>
	[Serializable]
	public class ResultMessageCollection : Collection<ResultMessage>
	{

		#region Methods: Public

		/// <summary>
		/// Adds an information message.
		/// </summary>
		public void AddInfo(string message) {
			Add(new ResultMessage(MessageType.Information, message));
		}

		/// <summary>
		/// Adds an error message.
		/// </summary>
		public void AddError(string message) {
			Add(new ResultMessage(MessageType.Error, message));
		}

		#endregion

	}

	#endregion

}
