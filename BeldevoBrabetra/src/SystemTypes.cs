using System.Xml;

namespace Beldevo.Brabetra
{
    /// <summary>
    /// The server's folders. The host registers it in ExtPoint.Services.
    /// </summary>
    public interface ISystemPath
    {
        /// <summary>
        /// The server root; Sysdata and Resources lie under it.
        /// </summary>
        string ServerRoot { get; }

        /// <summary>
        /// The folder of a job, ending with a path separator (node parameter files are its name
        /// plus "Node{n}.xml").
        /// </summary>
        string JobPath(int jobID);

        /// <summary>
        /// The folder where a job's surfaces, mark PDFs and previews are written.
        /// </summary>
        string JobLayoutPath(int jobID);
    }

    /// <summary>
    /// An XML document kept in a file: parameter files, JDF templates, curves.
    /// </summary>
    public class XmlDocFile : XmlDocument
    {
    }

    /// <summary>JTPs.JTPStatus: the low two bits are the reported state; 128 = offered, 64 = busy.</summary>
    public enum JTPStatus : byte
    {
        Nouse = 0,
    }

    /// <summary>Account.UserOnline.</summary>
    public enum UserOnlineState : byte
    {
        Offline = 0,
        Online = 1,
    }

    /// <summary>Jobs.brdStatus.</summary>
    public enum JobStatus
    {
        Normal = 0,
        Deleting = 1,
    }

    /// <summary>Process.CancelTag, as WrapperDB names it; CancelationTag names the same values.</summary>
    public enum ProcessCancel : byte
    {
        Normal = 0,
        CancelPending = 1,
    }

    /// <summary>Process.CancelTag, as WrapperOP names it.</summary>
    public enum CancelationTag : byte
    {
        Normal = (byte)ProcessCancel.Normal,
        TagCanceling = (byte)ProcessCancel.CancelPending,
    }

    /// <summary>Process.FinishTag.</summary>
    public enum ProcessState : byte
    {
        Active = 0,
        Closed = 1,
    }

    /// <summary>Process.ErrorTag.</summary>
    public enum ErrorTag : byte
    {
        NoError = 0,
        YesError = 1,
    }

    /// <summary>
    /// The result an engine reports for an operation (OpOver). Oper.Status of a finished operation
    /// is the result plus 2.
    /// </summary>
    public enum OTRCode : byte
    {
        Success = 0,
        Failed = 1,
        LastFailed = 2,
    }

    /// <summary>Oper.Status, as WrapperOP names it.</summary>
    public enum OperStatus : byte
    {
        OpWaiting = 0,
        OpRunning = 1,
        OpSucceed = (byte)OTRCode.Success + 2,
        OpCanceled = (byte)OTRCode.Failed + 2,
        OpOtherFailed = (byte)OTRCode.LastFailed + 2,
    }

    /// <summary>Oper.Status, as WrapperDB names it.</summary>
    public enum OperState : byte
    {
        NoMore = (byte)OperStatus.OpWaiting,
        Processing = (byte)OperStatus.OpRunning,
        Dead = (byte)OperStatus.OpCanceled,
    }

    /// <summary>
    /// Resources.Type of the resources that the base library and the processes name; the values
    /// agree with Stock.ResTypeID where both name a type.
    /// </summary>
    public enum ResType : byte
    {
        /// <summary>The job itself handed to a node as its input.</summary>
        JOB = 0,
        /// <summary>A typeset (composed) file.</summary>
        COMPO = 10,
        /// <summary>A node's output file.</summary>
        OUTPUT_FILE = 11,
        /// <summary>A PDF page with its PagePDFInfo.</summary>
        PagePDFInfo = Stock.ResTypeID.PagePDF,
        /// <summary>A mark PDF made by the Compose node.</summary>
        PICA_TMP_PDF = Stock.ResTypeID.PagePDF,
        /// <summary>The Compose template.</summary>
        PICA_CFG_FC_TEMPLATE = Stock.ResTypeID.ComposerTPL,
    }
}
