/*
 * Declares turning a stream into a collection of entities of the given entity schema.
 */
namespace DorraVex.Core.Packages
{
    using System.Collections.Generic;
    using System.IO;
    using DorraVex.Core.Entities;

    internal interface IPackageSchemaDataSerializer
    {
        #region Methods: Public

        ICollection<Entity> Deserialize(Stream stream, EntitySchema schema);

        #endregion
    }
}
