namespace DorraVex.Common
{
	using System;
	using System.Threading;

	/// <summary>
	/// Runs an action once, when disposed.
	/// </summary>
	public sealed class Disposable : IDisposable
	{

		#region Fields: Private

		private Action _disposeAction;

		#endregion

		#region Constructors: Public

		public Disposable(Action disposeAction) {
			_disposeAction = disposeAction;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Instance that does nothing when disposed.
		/// </summary>
		public static IDisposable Empty { get; } = new Disposable(null);

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public void Dispose() {
			Interlocked.Exchange(ref _disposeAction, null)?.Invoke();
		}

		#endregion

	}
}
