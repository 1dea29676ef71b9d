using Beldevo.Interop;
using Beldevo.PDF;

namespace Beldevo.Brabetra
{
    /// <summary>
    /// Opens PDF files (protected ones too) for their page information. The host registers it in
    /// ExtPoint.Services.
    /// </summary>
    public interface IPDFOpen
    {
        /// <summary>The opened file; disposing of it closes the file.</summary>
        IHosted<IDoPageInfo> Open(string pathName);

        /// <summary>
        /// What makes a merging object (in the host) read the encrypted file that pageInfo has
        /// open; it throws NotSupportedException for an encryption it cannot open.
        /// </summary>
        System.Action<object> Cryptor(IComHost host, IDoPageInfo pageInfo);
    }

    /// <summary>Facts about the resources of the server. The host registers it in ExtPoint.Services.</summary>
    public interface IResourceService
    {
        /// <summary>True when the resource is a page of a file of several pages.</summary>
        bool MultiPage(int resID);
    }
}
