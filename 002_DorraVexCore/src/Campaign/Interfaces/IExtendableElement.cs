using System.Collections.Generic;

namespace DorraVex.Core.Campaign.Interfaces
{
	/// <summary>
	/// Campaign schema element that adds extension elements to the schema next to itself.
	/// </summary>
	public interface IExtendableElement
	{
		/// <summary>
		/// Creates the extension elements of the element.
		/// </summary>
		/// <returns>New extension elements.</returns>
		IEnumerable<CampaignSchemaElement> CreateElementExtensions();
	}
}
