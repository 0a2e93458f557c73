/*
 * Provides a LINQ queryable front end over entity schemas. EntityQuery<T> holds an expression tree
 * and hands it to EntityQueryProvider, either to build an EntitySchemaQuery or to run it and
 * enumerate the results. EntityEnumerable<T> materializes results eagerly into a list. It either
 * projects an existing EntityCollection, or runs a Select through a data reader and loads each row
 * into a new entity. EntityQueryUtilities supplies entity and primitive type checks, the rule for
 * which schema columns may be queried, and compiled projector delegates. Projectors are cached by
 * type pair, except those for back-reference decorators.
 */
namespace DorraVex.Core.Entities
{

	using System;
	using System.Collections;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	#region Class: EntityQuery<T>

	public class EntityQuery<T> : IEntityQuery, IOrderedQueryable<T>, IQueryable<T>, IQueryable
	{

		#region Constructors: Public

		/// <summary>
		/// A root query: the expression is a constant holding the query itself, which later LINQ
		/// operator calls wrap.
		/// </summary>
		public EntityQuery(UserConnection userConnection) {
			_userConnection = userConnection;
			Provider = new EntityQueryProvider(userConnection);
			Expression = Expression.Constant(this);
		}

		/// <summary>
		/// Used for composed queries whose expression already contains operator calls around a
		/// root.
		/// </summary>
		public EntityQuery(UserConnection userConnection, EntityQueryProvider provider, Expression expression) {
			_userConnection = userConnection;
			Provider = provider;
			Expression = expression;
		}

		#endregion

		#region Fields: Private

		private EntityQueryProvider _provider;
		private readonly UserConnection _userConnection;

		#endregion

		#region Properties: Public

		private Type _rootSchemaType = typeof(T);

		public Type ElementType {
			get { return _rootSchemaType; }
			private set { _rootSchemaType = value; }
		}

		public Expression Expression { get; private set; }

		public EntityQueryProvider Provider {
			get { return _provider; }
			set { _provider = value; }
		}

		IQueryProvider IQueryable.Provider {
			get { return _provider; }
		}

		#endregion

		#region Methods: Public

		public EntitySchemaQuery CreateEmptyEntitySchemaQuery() {
			// Relies on the element type's CLR name matching an entity schema name.
			return new EntitySchemaQuery(_userConnection.EntitySchemaManager, ElementType.Name);
		}

		public EntitySchemaQuery BuildEntitySchemaQuery() {
			// The provider walks the expression tree to build the schema query; no data is read
			// here.
			return Provider.Build(Expression);
		}

		public IEnumerator GetEnumerator() {
			// The non-generic path asks the provider for results of ElementType, while the generic
			// one below uses T.
			return (Provider.ExecuteEnumerable(ElementType, Expression)).GetEnumerator();
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator() {
			return (Provider.ExecuteEnumerable<T>(Expression)).GetEnumerator();
		}

		#endregion

	}

	#endregion

	#region Class: EntityEnumerable<T>

	public class EntityEnumerable<T> : IEnumerable<T>
	{

		#region Constructors: Public

		public EntityEnumerable(Select select) {
			DorraVex.Common.ValidateUtilities.CheckArgumentNull(select, "select");
			DorraVex.Common.ValidateUtilities.CheckArgumentNull(select.UserConnection, "select.UserConnection");
			_select = select;
			// Default projector is a plain cast from Entity to T.
			_projector = (Func<Entity, T>)EntityQueryUtilities.CreateSimpleProjector(typeof(Entity), typeof(T));
		}

		public EntityEnumerable(EntityCollection entities, Func<Entity, T> projector) {
			_select = null;
			_entities = entities;
			// A null projector falls back to the same cast used by the Select constructor.
			_projector = projector ?? (Func<Entity, T>)EntityQueryUtilities.CreateSimpleProjector(typeof(Entity), typeof(T));
		}

		#endregion

		#region Fields: Private

		private Select _select;
		private EntityCollection _entities;
		private readonly Func<Entity, T> _projector;

		#endregion

		#region Methods: Public

		public IEnumerator<T> GetEnumerator() {
			// All rows are read into this list before the first item is returned, so the
			// connection and reader are closed before the caller iterates.
			var result = new List<T>();
			if (_select == null) {
				foreach (Entity item in _entities) {
					result.Add(_projector(item));
				}
				return result.GetEnumerator();
			} else {
				using (DBExecutor dbExecutor = _select.UserConnection.EnsureDBConnection()) {
					using (System.Data.IDataReader reader = _select.ExecuteReader(dbExecutor)) {
						while (reader.Read()) {
							// Creates entities of type T itself, so T must be an entity type with
							// a constructor taking a UserConnection.
							var entity = GenericFactory.CreateEntity(_select.UserConnection, typeof(T));
							// Rows for which Load returns false are skipped without error.
							if (entity.Load(reader)) {
								result.Add(_projector(entity));
							}
						}
					}
				}
			}
			return result.GetEnumerator();
		}

		#endregion

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

	}

	#endregion

	#region Class: EntityQueryUtilities

	public static class EntityQueryUtilities
	{
		#region Fields: Private

		/// <summary>
		/// Key is the source full name followed directly by the destination full name, with no
		/// separator.
		/// </summary>
		private static readonly ConcurrentDictionary<string, Delegate> _projectorCache =
			new ConcurrentDictionary<string, Delegate>();

		private static readonly Type _entityType = typeof(Entity);

		#endregion

		internal static bool IsBackReferencePropertiesDecorator(Type type) {
			return GlobalAppSettings.FeatureUseODataV4BackRefProperties &&
					type.FullName.StartsWith(DorraVex.Core.Constants.ODataConstants.ODataNamespaceName);
		}

		public static bool CanUseColumnForQuery(EntitySchemaColumn column) {
			// Excludes stream, color and secure-text columns. Hash-text columns are allowed only
			// when the CRC feature flag is on.
			return (column.ValueType != typeof(System.IO.Stream))
					&& (column.ValueType != typeof(System.Drawing.Color))
					&& !(column.DataValueType is SecureTextDataValueType)
					&& (GlobalAppSettings.FeatureEnableODataCRCType || !(column.DataValueType is HashTextDataValueType));
		}

		public static bool IsEntityType(this Type source) {
			// Uses IsSubclassOf, so Entity itself is not treated as an entity type, only types
			// derived from it.
			return source.IsSubclassOf(_entityType);
		}

		public static bool IsPrimitiveType(this Type source) {
			// Nullable forms such as Guid? are not matched.
			return source.IsPrimitive || source == typeof(Guid) || source == typeof(string)
				|| source == typeof(DateTime) || source == typeof(decimal);
		}
		public static Delegate CreateSimpleProjector(Type sourceType, Type destinationType) {
			// Decorator projectors are not cached and are compiled again on every call. The
			// decorator must have a constructor taking its base type, fed with the entity cast to
			// the decorator's base type.
			if (IsBackReferencePropertiesDecorator(destinationType)) {
				var baseType = destinationType.BaseType;
				var parameterEntity = Expression.Parameter(sourceType, "entity");
				var convert = Expression.Convert(parameterEntity, baseType);
				return Expression.Lambda(
					Expression.New(destinationType.GetConstructor(new[] { baseType }), convert),
					parameterEntity).Compile();
			}
			var cacheKey = sourceType.FullName + destinationType.FullName;
			// Two concurrent first calls for the same pair can each compile a delegate; the later
			// assignment is the one kept.
			if (_projectorCache.ContainsKey(cacheKey)) {
				return _projectorCache[cacheKey];
			}
			ParameterExpression parameterExpression = Expression.Parameter(sourceType, "entity");
			// The cast is checked when the delegate runs, so an entity of another type raises
			// InvalidCastException at projection time.
			Delegate projector = Expression.Lambda(Expression.Convert(parameterExpression, destinationType),
				parameterExpression).Compile();
			_projectorCache[cacheKey] = projector;
			return projector;
		}

	}

	#endregion

}
