namespace DorraVex.Core.Factories
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core.DI;
	using Ninject;
	using Ninject.Activation;
	using Ninject.Modules;
	using Ninject.Parameters;

	#region Class: DorraVexKernel

	/// <summary>
	/// Kernel of <see cref="ClassFactory"/>: a service without binding is taken from <see cref="CoreApiContainer"/>
	/// before a concrete class is created itself.
	/// </summary>
	internal class DorraVexKernel : StandardKernel
	{

		#region Constructors: Public

		public DorraVexKernel(params NinjectModule[] modules) : base(modules) {
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override object HandleMissingBinding(Type service, IEnumerable<IParameter> parameters,
				IContext parentContext) {
			return CoreApiContainer.Resolve(service) ?? base.HandleMissingBinding(service, parameters, parentContext);
		}

		#endregion

	}

	#endregion

}
