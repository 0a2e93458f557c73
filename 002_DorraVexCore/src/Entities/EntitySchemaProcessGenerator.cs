namespace DorraVex.Core.Entities
{
	using DorraVex.Core.Process;

	#region Class: EntitySchemaProcessGenerator

	/// <summary>
	/// Generator of the events process of an entity schema: the process gets the typed property "Entity" of the
	/// entity that owns it.
	/// </summary>
	public class EntitySchemaProcessGenerator : EmbeddedProcessSchemaGenerator
	{

		#region Constructors: Public

		public EntitySchemaProcessGenerator(UserConnection userConnection, string namespaceName)
			: base(userConnection, namespaceName) {
			_targetPropertyName = "Entity";
		}

		#endregion

	}

	#endregion

}
