namespace DorraVex.Core.SchemaResource
{
	using System.Collections.Generic;
	using DorraVex.Common;

	#region Interface: ILocalizableMetaItem

	///<summary>
	/// Localization feature. At this stage it is not used in the code, but will be used in the future for typification of features.
	///<para>Attention! The feature may be changed.</para>
	///</summary>
	internal interface ILocalizableMetaItem
	{
		#region - Methods: Public 

		/// <summary>
		/// Initializes localizable values.
		/// </summary>
		/// <param name="storage">Resource storage.</param>
		/// <param name="resourceManagerName">Resource manager name.</param>
		/// <param name="resourceGroupName">Resource group name.</param>
		void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName, string resourceGroupName);

		/// <summary>
		/// Gets localizable values.
		/// </summary>
		/// <param name="values">Resource values.</param>
		/// <param name="shouldIncludeInherited">Should include inherited.</param>
		void GetLocalizableValues(ICollection<LocalizableValue> values, bool shouldIncludeInherited);

		/// <summary>
		/// Loads localizable values.
		/// </summary>
		void LoadLocalizableValues();
		#endregion
		
	}
	#endregion

}
