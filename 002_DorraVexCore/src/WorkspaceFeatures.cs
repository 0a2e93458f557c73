using System;
using DorraVex.Core.Configuration;

namespace DorraVex.Core
{

	/// <summary>
	/// Представляет класс для доступа к функциональности рабочего пространства.
	/// </summary>
	/// <value>Функциональность рабочего пространства.</value>
	public class WorkspaceFeatures
	{
		#region Constructors: Private

		/// <summary>
		/// Private so the single shared instance is the only one.
		/// </summary>
		private WorkspaceFeatures() { }

		#endregion

		private static readonly WorkspaceFeatures _instance = new WorkspaceFeatures();

		#region Properties: Internal

		internal static WorkspaceFeatures Instance
		{
			get
			{
				return _instance;
			}
		}

		/// <summary>
		/// Must be assigned before HasFeature is called; the getter is private so only this class
		/// reads it.
		/// </summary>
		internal AppConnection AppConnection { private get; set; }

		#endregion

		#region Methods: Public

		/// <summary>
		/// Возвращает значение, указывающее, включена ли функциональность.
		/// </summary>
		/// <param name="feature">Функциональность.</param>
		/// <returns>Функциональность включена.</returns>
		/// <exception cref="ArgumentNullException">Получено пустое значение.</exception>
		public static bool HasFeature(string feature) {
			// Throws a null-reference exception if AppConnection has not been set yet.
			return Instance.AppConnection.HasWorkspaceFeature(feature);
		}
		#endregion

	}

}
