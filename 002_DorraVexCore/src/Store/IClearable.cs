namespace DorraVex.Core.Store
{
	/// <summary>
	/// Interface provides <see cref="Clear"/> method. Clears object internal state.
	/// </summary>
	public interface IClearable
	{
		/// <summary>
		/// Clears current object.
		/// </summary>
		void Clear();
	}
}
