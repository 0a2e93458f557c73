namespace DorraVex.Core
{
	using System.Collections.ObjectModel;
	using System.Linq;

	#region Class: DesignModePropertyDescriptorCollection

	/// <summary>
	/// Описания свойств класса для дизайнера.
	/// </summary>
	public class DesignModePropertyDescriptorCollection : Collection<DesignModePropertyDescriptor>
	{

		#region Methods: Public

		/// <summary>
		/// Возвращает описание свойства по имени или null.
		/// </summary>
		public DesignModePropertyDescriptor FindByName(string name) {
			return this.FirstOrDefault(descriptor => descriptor.Name == name);
		}

		#endregion

	}

	#endregion

}
