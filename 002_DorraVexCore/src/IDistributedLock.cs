namespace DorraVex.Core
{
	using System;

	/// <summary>
	/// Механизм распределённых блокировок.
	/// </summary>
	public interface IDistributedLock: IDisposable
	{
		/// <summary>
		/// Пытается получить блокировку с ключом <code>key</code> и таймаутом <code>timeout</code>.
		/// </summary>
		/// <param name="key">Ключ блокировки.</param>
		/// <param name="timeout">Таймаут блокировки.</param>
		/// <returns>Блокировка или <code>null</code>, если не удалось получить блокировку.</returns>
		IDisposable TryLock(string key, TimeSpan timeout);
	}
}
