namespace DorraVex.Core.Packages
{
    /// <summary>
    /// Interface for descriptor content comparer.
    /// </summary>
    public interface IDescriptorComparer
    {
        #region Methods : Public

        /// <summary>
        /// The method determines whether an item is new.
        /// </summary>
        /// <param name="sourceItem">Source item.</param>
        /// <returns>Returns true if item no exists in source, otherwise false.</returns>
        bool IsItemNew(Descriptor sourceItem);

        /// <summary>
        /// Checks whether the item has changed.
        /// </summary>
        /// <param name="sourceItem">Source item.</param>
        /// <param name="targetItem">Target item.</param>
        /// <returns>Returns true - if item no exists in source otherwise false.</returns>
        bool IsItemChanged(Descriptor sourceItem, Descriptor targetItem);

        /// <summary>
        /// Checks whether the item was deleted.
        /// </summary>
        /// <param name="targetItem">Target item.</param>
        /// <returns>Returns true - if item exists only in target, otherwise false.</returns>
        bool IsItemDeleted(Descriptor targetItem);

        /// <summary>
        /// Checks whether the item content has changed.
        /// </summary>
        /// <param name="sourceItem">Source item.</param>
        /// <param name="targetItem">Target item.</param>
        /// <returns>Returns true - if item no exists in source otherwise false.</returns>
        bool IsItemOrContentChanged(Descriptor sourceItem, Descriptor targetItem);

        #endregion Methods : Public
    }
}
