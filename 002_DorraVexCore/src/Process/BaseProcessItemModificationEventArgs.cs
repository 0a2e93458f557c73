/*
 * Event arguments for process schema item actions that expose the inherited Item as a typed item.
 */
namespace DorraVex.Core.Process
{
	public class BaseProcessItemModificationEventArgs<TBaseProcessSchema> : SchemaManagerItemActionEventArgs
		where TBaseProcessSchema : BaseProcessSchema, ISchemaManagerSchema<TBaseProcessSchema>
	{

	#region Properties: Public

		/// <summary>
		/// The getter uses a hard cast, so reading throws if Item holds another type. Setting
		/// writes Item directly.
		/// </summary>
		public ISchemaManagerItem<TBaseProcessSchema> ActiveVersionItem {
			get {
				return (ISchemaManagerItem<TBaseProcessSchema>)Item;
			}
			set {
				Item = value;
			}
		} 

	#endregion

	}
	
}
