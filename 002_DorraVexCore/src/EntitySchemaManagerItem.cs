namespace DorraVex.Core
{
	using System.Text;
	using DorraVex.Core.Entities;

    /// <summary>
    /// Represents a manager element containing the object schema.
    /// </summary>
    public class EntitySchemaManagerItem : SchemaManagerItem<EntitySchema>
    {
		
	    #region Constructors: Public
			
        /// <summary>
        /// Creates an instance of the <see cref="EntitySchemaManagerItem"/> class.
        /// </summary>
        /// <param name="manager">Object schema manager.</param>
        public EntitySchemaManagerItem(EntitySchemaManager manager) : base(manager) { }

	    #endregion
		
	    #region Methods: Protected

	    /// <summary>
	    /// Adds the descriptor's metadata hash to the base hash data, so a change in entity
	    /// metadata changes the item hash. The cast throws if the descriptor is not an
	    /// EntitySchemaManagerItemDescriptor.
	    /// </summary>
	    protected override StringBuilder GetHashData() {
		    var sB = base.GetHashData();
		    EntitySchemaManagerItemDescriptor descriptor = (EntitySchemaManagerItemDescriptor)Descriptor;
		    sB.Append(descriptor.MetaDataHash);
		    return sB;
	    }

	    #endregion
		
    }
}
