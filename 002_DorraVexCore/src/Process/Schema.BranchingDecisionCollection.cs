/*
 * Applies each localization step to every branching decision in the collection. During resource
 * setup each item receives the group name extended with "BranchingDecisions", and the item then
 * appends its own name, so group "G" and an item named "Yes" give "G.BranchingDecisions.Yes".
 */
namespace DorraVex.Core.Process
{
	using DorraVex.Common;
	using System.Collections.Generic;

	public class BranchingDecisionCollection : FactoryMetaItemCollection<BranchingDecision>
	{

		#region Methods: Protected

		protected internal virtual void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName,
			string resourceGroupName) {
			foreach (BranchingDecision item in this) {
				item.InitializeLocalizableValues(storage, resourceManagerName, StringUtilities
					.ConcatIfNotEmpty(resourceGroupName, "BranchingDecisions", "."));
			}
		}

		protected internal virtual void GetLocalizableValues(ICollection<LocalizableValue> values) {
			foreach (BranchingDecision item in this) {
				item.GetLocalizableValues(values);
			}
		}

		protected internal virtual void LoadLocalizableValues() {
			foreach (BranchingDecision item in this) {
				item.LoadLocalizableValues();
			}
		}

		#endregion

	}

}
