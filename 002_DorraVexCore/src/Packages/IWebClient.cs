/*
 * Declares a disposable client that downloads a URI to a file.
 */
namespace DorraVex.Core.Packages
{
    using System;

	internal interface IWebClient : IDisposable
    {
        #region Methods: Public

        void DownloadFile(Uri address, string fileName);

        #endregion
    }
}
