namespace DorraVex.Core
{
	using System;
	using System.Reflection;

	/// <summary>
	/// Предоставляет возможность установить обработчик события <see cref="AppDomain.ReflectionOnlyAssemblyResolve"/>.
	/// </summary>
	internal interface IAssemblyResolveListenerInstaller: IDisposable
	{

		/// <summary>
		/// Устанавливает обработчик события <see cref="AppDomain.ReflectionOnlyAssemblyResolve"/>.
		/// </summary>
		/// <param name="resolveFunc">Обработчик события.</param>
		void Install(Func<string, Assembly> resolveFunc);

	}
}
