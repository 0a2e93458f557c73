namespace DorraVex.Core.Campaign.Interfaces
{
	/// <summary>
	/// Campaign schema element with a priority; elements of higher priority are generated first.
	/// </summary>
	public interface IElementPriority
	{
		/// <summary>
		/// Priority of the element.
		/// </summary>
		int Priority { get; }
	}
}
