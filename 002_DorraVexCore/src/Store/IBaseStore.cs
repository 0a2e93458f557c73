using System.Collections.Generic;

namespace DorraVex.Core.Store
{
	#region Interface: IBaseStore

	/// <summary>
	/// Base store.
	/// </summary>
	public interface IBaseStore
	{
		#region Indexers: Public
		/// <summary>
		/// The indexer gives plain key access shared by every store kind.
		/// </summary>
		object this[string key] { get; set; }
		#endregion

		#region Methods: Public
		/// <summary>
		/// Takes string parameters, so each store must parse the parameters it needs.
		/// </summary>
		void Initialize(IDictionary<string, string> parameters);

		void Remove(string key);
		#endregion
	}

	/// <summary>
	/// Specifies storing levels of objects.
	/// </summary>
	public enum DataLevel
	{
		/// <summary>
		/// Request level.
		/// </summary>
		Request,

		/// <summary>
		/// Session level.
		/// </summary>
		Session,

		/// <summary>
		/// Application level.
		/// </summary>
		Application
	}
	#endregion
}
