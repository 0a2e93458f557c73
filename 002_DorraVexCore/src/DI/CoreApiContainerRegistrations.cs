namespace DorraVex.Core.DI
{
	using DorraVex.Common.Culture;
	using DorraVex.Common.IO;
	using DorraVex.Core.Compilation;
	using DorraVex.Core.Culture;
	using DorraVex.Core.DB;
	using DorraVex.Core.DB.DbComparer;
	using DorraVex.Core.DB.DbStructureReader;
	using DorraVex.Core.DesignMode;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Entities.Optimization;
	using DorraVex.Core.Entities.Optimization.Interfaces;
	using DorraVex.Core.Formula.Converter;
	using DorraVex.Core.Formula.Converter.Interfaces;
	using DorraVex.Core.Packages;
	using DorraVex.Core.PackageHierarchy;
	using DorraVex.Core.PubSub;
	using DorraVex.Core.Tasks;
	using DorraVex.IO;
	using Microsoft.Extensions.DependencyInjection;

	#region Class: CoreApiContainerRegistrations

	/// <summary>
	/// The default registrations of <see cref="CoreApiContainer"/>: the code's own implementations of the services
	/// that it resolves. <see cref="AppConnection"/> registers itself on initialization; the host registers the
	/// scoped <see cref="UserConnection"/>.
	/// </summary>
	internal static class CoreApiContainerRegistrations
	{

		#region Methods: Private

		private static UserConnection GetSystemUserConnection(System.IServiceProvider serviceProvider) {
			return serviceProvider.GetRequiredService<AppConnection>().SystemUserConnection;
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Adds the default registrations to the collection.
		/// </summary>
		internal static void Register(IServiceCollection services) {
			services.AddTransient(serviceProvider => (SystemUserConnection)GetSystemUserConnection(serviceProvider));
			services.AddSingleton<IFile, FileWrapper>();
			services.AddSingleton<IDirectory, DirectoryWrapper>();
			services.AddSingleton<IUserConnectionAccessor, UserConnectionAccessor>();
			services.AddSingleton<IUserPasswordValidator, UserPasswordValidator>();
			services.AddSingleton<ICultureProvider, CultureProvider>();
			services.AddSingleton<IPubSubServer, InMemoryPubSubServer>();
			services.AddSingleton<ITaskRunner, TaskRunner>();
			services.AddSingleton<IAppSchedulerWraper, AppSchedulerWraper>();
			services.AddSingleton<IFormulaItemFactoryMediator, FormulaItemFactoryMediator>();
			services.AddTransient<IDataIsolationHelper>(serviceProvider => new DataIsolationHelper());
			services.AddTransient<IClientUnitSchemaDecorator>(serviceProvider =>
				new CoreClientUnitSchemaDecorator(serviceProvider.GetRequiredService<AppConnection>()));
			services.AddTransient<IDesignModeFactory, DesignModeFactory>();
			services.AddTransient<IPackageStorageFactory, PackageStorageFactory>();
			services.AddTransient<IStandalonePackage, StandalonePackage>();
			services.AddTransient<IProjectBuilder, ProjectBuilder>();
			services.AddTransient<IPackageTypeProvider>(serviceProvider =>
				new PackageTypeProvider(GetSystemUserConnection(serviceProvider)));
			services.AddTransient<IDbStructureReader>(serviceProvider => {
				UserConnection userConnection = serviceProvider.GetService<UserConnection>()
					?? GetSystemUserConnection(serviceProvider);
				return new DbStructureReader(userConnection, userConnection.DBEngine);
			});
			services.AddTransient<IEntitySchemaDbComparer, EntitySchemaDbComparer>();
			services.AddTransient<IEntitySchemaForeignKeyDbComparer, EntitySchemaForeignKeyDbComparer>();
			services.AddTransient<IEntitySchemaIndexDbComparer, EntitySchemaIndexDbComparer>();
			services.AddTransient<IEntitySchemaColumnDbComparer, EntitySchemaColumnDbComparer>();
			services.AddTransient<IQueryOptimizeHandlersFactory, QueryOptimizeHandlersFactory>();
			services.AddTransient<EntitySchemaQueryOptimizer>();
			services.AddTransient<EntitySchemaQueryAnalyzer>();
			services.AddTransient<IEntitySchemaQueryAnalyzeFilterRule, EntitySchemaQueryAnalyzeExistsFilterRule>();
			services.AddTransient<IEntitySchemaQueryOptimizeModeHandler, QuerySeparateModeHandler>();
		}

		#endregion

	}

	#endregion

}
