namespace DorraVex.Core.DcmProcess
{
	using System.Collections.ObjectModel;
	using DorraVex.Common;
	using DorraVex.Core.Entities;

	#region Class: EntityDcmRequiredElementValidationMessage

	/// <summary>
	/// Validation message of a record that leaves a case stage with required elements not
	/// completed.
	/// </summary>
	public class EntityDcmRequiredElementValidationMessage : EntityValidationMessage
	{

		#region Constants: Private

		private const string ResourceManagerName = "DorraVex.Core";
		private const string MessageResourceName = "Entity.Exception.DcmRequiredElementsNotCompleted";
		private const string ElementsSeparator = ", ";

		#endregion

		#region Properties: Public

		/// <summary>
		/// Captions of the required elements that are not completed.
		/// </summary>
		public Collection<string> Elements { get; set; } = new Collection<string>();

		/// <summary>
		/// Localized text that lists the elements, so two messages about the same elements have
		/// the same text.
		/// </summary>
		public override string Text {
			get {
				string elements = string.Join(ElementsSeparator, Elements);
				return string.Format(new LocalizableString(ResourceManagerName, MessageResourceName), elements);
			}
		}

		#endregion

	}

	#endregion

}
