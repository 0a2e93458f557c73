#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
namespace DorraVex.Core.PerfLogger
{
    /// <summary>
    /// Writes a performance record.
    /// </summary>
    public interface IPerfLogger
    {
        #region Methods : Public

        /// <summary>
        /// The parameter object holds the values to log.
        /// </summary>
        void Log(object parameters);

        #endregion Methods : Public
    }
}
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
