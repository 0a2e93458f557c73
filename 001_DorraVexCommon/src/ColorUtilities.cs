namespace DorraVex.Common
{
	using System.Drawing;

	#region Class: ColorUtilities

	/// <summary>
	/// Methods that work with colors.
	/// </summary>
	public static class ColorUtilities
	{

		#region Methods: Private

		private static int Decrease(byte component, byte value) {
			return component > value ? component - value : 0;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the color darkened: each of its red, green and blue components lessened by the value, down
		/// to zero. The alpha component stays.
		/// </summary>
		public static Color BrightnessDown(this Color color, byte value) {
			return Color.FromArgb(color.A, Decrease(color.R, value), Decrease(color.G, value),
				Decrease(color.B, value));
		}

		#endregion

	}

	#endregion

}
