/*
 * Declares initializing assignment options, either with no input or from a
 * ChangeProcessElementPerformerCommand.
 */
namespace DorraVex.Core.Process
{
    internal interface IAssignmentOptionsInitializer
    {
        #region Methods: Public
        void Init();
        void Init(ChangeProcessElementPerformerCommand options);
        #endregion
    }
}
