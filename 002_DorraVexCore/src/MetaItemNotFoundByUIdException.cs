/*
 * Defines a not-found exception keyed by a meta item's Guid. The constructor formats a localized
 * message with the identifier and keeps the Guid for callers to inspect.
 */
namespace DorraVex.Core
{
    using System;
    using DorraVex.Common;

    /// <summary>
    /// Elements not found exception when searching by unique identifier.
    /// </summary>
    [Serializable]
    [Obsolete("7.10 | Exception is not in use and will be removed in upcoming builds")]
	public class MetaItemNotFoundByUIdException : ItemNotFoundException
    {

        #region Fields: Private

        private const string ResourceItemKey = "MetaItemCollection.Exception.ItemNotFoundBy.UId";

        #endregion

        #region Constructors: Public

        /// <summary>
        /// The "B" format wraps the Guid in braces, and upper-casing makes the message show, for
        /// example, {0F8FAD5B-D9CB-469F-A165-70867728950E}.
        /// </summary>
        public MetaItemNotFoundByUIdException(Guid metaItemUId) 
			: base(string.Format(new LocalizableString("DorraVex.Core", ResourceItemKey), metaItemUId.ToString("B").ToUpperInvariant())) {
                MetaItemUId = metaItemUId;
		}

        #endregion

        #region Properties: Public

        public Guid MetaItemUId { get; private set; }

		#endregion
	}
}
