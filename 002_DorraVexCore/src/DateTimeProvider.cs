/*
 * Supplies the current UTC time through a replaceable delegate that defaults to DateTime.UtcNow,
 * and converts a TimeSpan to a DateTime by delegating to DateTimeUtilities.
 */
using System;
using DorraVex.Common;

namespace DorraVex.Core {

	#region Class: DateTimeProvider

	/// <summary>
	/// Provides the ability to get the current date using <see cref="DateTime.UtcNow"/>.
	/// </summary>
	public class DateTimeProvider : IDateTimeProvider
	{

		#region Private Field: Static 

		private readonly static DateTimeProvider _instance = new DateTimeProvider();

		private readonly Func<DateTime> _getUtcNow = () => DateTime.UtcNow;
		
		#endregion

		#region Constructors: Public
		
		public DateTimeProvider() { }

		/// <summary>
		/// Lets callers supply their own clock, such as a fixed value; the argument is passed to
		/// CheckArgumentNull before it replaces the default.
		/// </summary>
		public DateTimeProvider(Func<DateTime> getUtcNow) {
			ValidateUtilities.CheckArgumentNull(getUtcNow, "getUtcNow");
			_getUtcNow = getUtcNow;
		}
		
		#endregion

		#region Properties: Public Static

		/// <summary>
		/// The shared instance is built with the parameterless constructor, so it reads
		/// DateTime.UtcNow.
		/// </summary>
		public static DateTimeProvider Instance {
			get {
				return _instance;
			}
		}
		
		#endregion
		
		#region Properties: Public

		public DateTime UtcNow {
			get {
				return _getUtcNow();
			}
		}
		
		#endregion

		#region Methods: Public

		public DateTime ToDateTime(TimeSpan time) {
			return DateTimeUtilities.ToDateTime(time);
		}
		
		#endregion

	}

	#endregion

}
