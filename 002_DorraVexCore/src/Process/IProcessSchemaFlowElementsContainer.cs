using System;
using System.Drawing;

namespace DorraVex.Core.Process
{
	#region Interface: IProcessSchemaFlowElementsContainer

	/// <summary>
	/// Provides access to the collection of flow elements in the container.
	/// </summary>
	public interface IProcessSchemaFlowElementsContainer
	{

		#region Properties: Public

		/// <summary>
		/// Gets the collection of flow elements.
		/// </summary>
		ProcessSchemaFlowElementCollection FlowElements { get; }

		/// <summary>
		/// Получает коллекцию артефактов.
		/// </summary>
		ProcessSchemaArtifactCollection Artifacts { get; }

		/// <summary>
		/// Set/Get - flag for collection expand/collapse.
		/// </summary>
		bool IsExpanded { get; set; }

		/// <summary>
		/// Get and set the size.
		/// </summary>
		/// <value>Size.</value>
		Size Size { get; set; }

		/// <summary>
		/// Set/Get internal name.
		/// </summary>
		/// <value>Internal name.</value>
		string Name { get; set; }

		/// <summary>
		/// Set/Get shapeUId.
		/// </summary>
		Guid UId { get; set; }

		#endregion

	}

	#endregion

}
