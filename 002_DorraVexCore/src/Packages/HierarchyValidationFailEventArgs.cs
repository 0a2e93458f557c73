namespace DorraVex.Core.Packages
{
	using System;

	#region Class: HierarchyValidationFailEventArgs

	/// <summary>
	/// Event arguments for hierarchy validation fail.
	/// </summary>
	public class HierarchyValidationFailEventArgs : EventArgs
	{
		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="HierarchyValidationFailEventArgs"/> class.
		/// </summary>
		/// <param name="exception">Exception.</param>
		public HierarchyValidationFailEventArgs(Exception exception) {
			Exception = exception;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Carries the exception that stopped the hierarchy check; the constructor does not check
		/// it for null.
		/// </summary>
		public Exception Exception {
			get; private set;
		}

		#endregion
	} 

	#endregion
} 
