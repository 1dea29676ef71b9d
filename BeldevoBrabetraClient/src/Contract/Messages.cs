// The data contract behind IElecrocClient: the requests the web service sends to the workflow
// server and the returns it reads, with the members the pages use. The bases ClientRequest and
// ServerReturn are in Beldevo.Brabetra.Client.Contract, the messages in Beldevo.Brabetra.Client
// (where the pages find them; the TIFF preview session's in Elecroc.Client.PreviewSession, the
// namespace the TIFF preview page names); both bases make all their subclasses in this assembly
// known to the serializer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Beldevo.Brabetra.Client.Contract
{
    /// <summary>
    /// The KnownType attribute names a static method of this class by string, so the serializer
    /// calls KnownTypes to learn which subclasses it may meet wherever a ClientRequest is declared.
    /// If the method is renamed and the string is not, the contract can no longer be built. The
    /// base has no data members, so a request's wire form holds only its own members. DataMember
    /// leaves IsRequired false and deserialization runs no constructors or field initializers, so a
    /// member the sender leaves out arrives as its type's default (0, false or null).
    /// </summary>
    [DataContract]
    [KnownType("KnownTypes")]
    public class ClientRequest
    {
        /// <summary>
        /// Private and static is enough, because the serializer finds the method by reflection. It
        /// returns every concrete subclass in this assembly. That includes RotateZoomPageRequest,
        /// which reaches ClientRequest only through PDFToolPageRequest.
        /// </summary>
        static IEnumerable<Type> KnownTypes()
        {
            return ContractTypes.Of(typeof(ClientRequest));
        }
    }

    /// <summary>
    /// ServerReturn gets its known types the same way as ClientRequest. ServerFault and the plain
    /// data classes such as NodeInfo do not derive from it, so they never appear in this set.
    /// </summary>
    [DataContract]
    [KnownType("KnownTypes")]
    public class ServerReturn
    {
        /// <summary>
        /// Delegates to ContractTypes.Of with this base, so every ServerReturn subclass added to
        /// this assembly is picked up with no attribute to edit.
        /// </summary>
        static IEnumerable<Type> KnownTypes()
        {
            return ContractTypes.Of(typeof(ServerReturn));
        }
    }

    /// <summary>
    /// The shared scan behind both bases' KnownTypes methods.
    /// </summary>
    static class ContractTypes
    {
        /// <summary>
        /// Of calls GetTypes on the assembly at once but filters lazily, so the Where clause runs
        /// when the serializer enumerates the result. Non-public and nested types are included too.
        /// </summary>
        public static IEnumerable<Type> Of(Type b)
        {
            // The scan covers the assembly of ClientRequest, not the caller's, so a subclass
            // declared in another assembly is not listed. IsAssignableFrom makes the test
            // transitive. Abstract types and open generic definitions are dropped because they
            // cannot be created from a message. For example, with b = ServerReturn, RetInt passes,
            // ServerReturn itself fails t != b, and NodeInfo fails IsAssignableFrom.
            return typeof(ClientRequest).Assembly.GetTypes()
                .Where(t => t != b && b.IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition);
        }
    }
}

namespace Beldevo.Brabetra.Client
{
    using Beldevo.Brabetra.Client.Contract;

    #region Plain returns
    /// <summary>
    /// With the data contract defaults, the contract name is the class name and each member's wire
    /// name is its field name, compared case-sensitively. Renaming a class or a field here
    /// therefore changes what the other side must send or read.
    /// </summary>
    [DataContract] public class RetInt : ServerReturn { [DataMember] public int Value; }
    /// <summary>
    /// A null array is written as nil and arrives as null, while an empty array arrives as empty,
    /// so readers of Value can see either.
    /// </summary>
    [DataContract] public class RetIntList : ServerReturn { [DataMember] public int[] Value; }
    [DataContract] public class RetString : ServerReturn { [DataMember] public string Value; }
    [DataContract] public class RetStrList : ServerReturn { [DataMember] public string[] Value; }
    [DataContract] public class RetResID : ServerReturn { [DataMember] public int ResID; }
    /// <summary>
    /// Members without an Order are written in ordinal name order, so this return goes out as ID,
    /// Progress, Result, whatever order the fields are declared in.
    /// </summary>
    [DataContract] public class RetAsyncOP : ServerReturn { [DataMember] public Guid ID; [DataMember] public int Progress; [DataMember] public string Result; }
    /// <summary>
    /// Carries only a Guid named ID, the same name and type as RetAsyncOP.ID.
    /// </summary>
    [DataContract] public class PollAsyncOP : ClientRequest { [DataMember] public Guid ID; }
    /// <summary>
    /// With no members, the message's type name is its whole content.
    /// </summary>
    [DataContract] public class ProbeServer : ClientRequest { }
    #endregion

    #region Resources
    /// <summary>
    /// ResInfo derives from neither base, so the assembly scan skips it. The serializer knows it as
    /// the element type of RetResInfo.Info.
    /// </summary>
    [DataContract]
    public class ResInfo
    {
        [DataMember] public int ResID;
        [DataMember] public int Type;
        [DataMember] public DateTime Version;
        [DataMember] public int ParentID;
        [DataMember] public int Status;
        [DataMember] public string Prefix;
        [DataMember] public int RefID;
    }

    /// <summary>
    /// The enum has no DataContract, so its members go on the wire by name. A value matching no
    /// named member cannot be serialized. None is 0, the default of an unset field, so a
    /// GetNodeInput with SortType left unset is written as None.
    /// </summary>
    public enum ResSortType { None = 0, Name = 1, Time = 2, Type = 3 }

    /// <summary>
    /// IgnoreOldImpo defaults to false when the sender leaves it out.
    /// </summary>
    [DataContract] public class GetResInfo : ClientRequest { [DataMember] public int JobID; [DataMember] public int ResType; [DataMember] public bool IgnoreOldImpo; }
    [DataContract] public class RetResInfo : ServerReturn { [DataMember] public ResInfo[] Info; }
    /// <summary>
    /// GetNodeInput and GetNodeOutput carry the same three members, so only the message type tells
    /// them apart.
    /// </summary>
    [DataContract] public class GetNodeInput : ClientRequest { [DataMember] public int NodeID; [DataMember] public ResSortType SortType; [DataMember] public bool Descent; }
    [DataContract] public class GetNodeOutput : ClientRequest { [DataMember] public int NodeID; [DataMember] public ResSortType SortType; [DataMember] public bool Descent; }
    /// <summary>
    /// NewImposeSetNodeInput does not derive from SetNodeInput. It repeats these three members and
    /// adds RefIDs as strings, so the two are separate contracts on the wire.
    /// </summary>
    [DataContract] public class SetNodeInput : ClientRequest { [DataMember] public int NodeID; [DataMember] public int[] Input; [DataMember] public string[] Prefix; }
    [DataContract] public class NewImposeSetNodeInput : ClientRequest { [DataMember] public int NodeID; [DataMember] public int[] Input; [DataMember] public string[] Prefix; [DataMember] public string[] RefIDs; }
    [DataContract] public class RemoveNodeInput : ClientRequest { [DataMember] public int NodeID; [DataMember] public int[] ResID; }
    [DataContract] public class AddSrcFile : ClientRequest { [DataMember] public int NodeID; [DataMember] public string[] PathName; }
    [DataContract] public class GetBlankID : ClientRequest { }
    /// <summary>
    /// The member name resName is lowercase, and the wire name matches it exactly.
    /// </summary>
    [DataContract] public class ResNameExists : ClientRequest { [DataMember] public string resName; }
    [DataContract] public class RetResNameExits : ServerReturn { [DataMember] public int ID; }
    [DataContract] public class DelRestoreRes : ClientRequest { [DataMember] public int JobID; [DataMember] public int ResType; }

    /// <summary>
    /// Unlike the two bases, this class lists its subclasses one by one. It is neither a
    /// ClientRequest nor a ServerReturn, so the assembly scan does not cover it, and a new detail
    /// subclass must be added to these attributes before RetResDetail can carry it.
    /// </summary>
    [DataContract]
    [KnownType(typeof(SrcFileDetail)), KnownType(typeof(PagePDFDetail)), KnownType(typeof(SurfaceDetail)), KnownType(typeof(DotFileDetail)), KnownType(typeof(DotPageDetail))]
    public class ResInfoDetail
    {
        /// <summary>
        /// Every detail subclass inherits JobID. On the wire, base members come before derived
        /// ones, so a SurfaceDetail is written as JobID followed by its own members.
        /// </summary>
        [DataMember] public int JobID;
    }

    /// <summary>
    /// PathName is declared separately in four of the subclasses, not on ResInfoDetail, so a reader
    /// must cast an element to its own type to reach it.
    /// </summary>
    [DataContract] public class SrcFileDetail : ResInfoDetail { [DataMember] public string PathName; }

    /// <summary>
    /// Member order on the wire is ordinal, with uppercase before lowercase, so nSubPageType is
    /// written after TypePageNo, last of all.
    /// </summary>
    [DataContract]
    public class PagePDFDetail : ResInfoDetail
    {
        [DataMember] public string PathName;
        [DataMember] public int PageNo;
        [DataMember] public int OrgPageNo;
        [DataMember] public int TypeCode;
        [DataMember] public int TypePageNo;
        [DataMember] public int PageFlags;
        [DataMember] public string SrcFileName;
        [DataMember] public string PartName;
        [DataMember] public string ColorMode;
        [DataMember] public float Creep;
        [DataMember] public string ReplacedByName;
        [DataMember] public bool Stamped;
        /// <summary>
        /// JtpType and nSubPageType also appear in SurfaceDetail, declared separately there.
        /// </summary>
        [DataMember] public int JtpType;
        [DataMember] public int nSubPageType;
    }

    /// <summary>
    /// Ordinal ordering puts isBack and nSubPageType after every capitalised member of this class.
    /// </summary>
    [DataContract]
    public class SurfaceDetail : ResInfoDetail
    {
        [DataMember] public int SigNo;
        [DataMember] public int SheetNo;
        [DataMember] public bool isBack;
        [DataMember] public string PathName;
        [DataMember] public string DisplayName;
        [DataMember] public string ReplacedByName;
        /// <summary>
        /// PdfResID is an int resource ID, the same kind of value as ResInfo.ResID.
        /// </summary>
        [DataMember] public int PdfResID;
        [DataMember] public bool Stamped;
        [DataMember] public int JtpType;
        [DataMember] public int nSubPageType;
    }

    /// <summary>
    /// Color is a single string here, while DotPageDetail carries Colors as an array.
    /// </summary>
    [DataContract] public class DotFileDetail : ResInfoDetail { [DataMember] public string PathName; [DataMember] public string Color; }

    /// <summary>
    /// BBox is a string here, while RetPageInfo and NodeInfo carry BBox as float[].
    /// </summary>
    [DataContract]
    public class DotPageDetail : ResInfoDetail
    {
        [DataMember] public string PageName;
        [DataMember] public string BBox;
        [DataMember] public int ResX;
        [DataMember] public int ResY;
        [DataMember] public string[] Colors;
        [DataMember] public int DisplayType;
        /// <summary>
        /// DisplayName is a string array here, while SurfaceDetail's DisplayName is a single
        /// string.
        /// </summary>
        [DataMember] public string[] DisplayName;
    }

    [DataContract] public class GetResDetail : ClientRequest { [DataMember] public int[] ResID; }
    /// <summary>
    /// Info is declared as ResInfoDetail[], so each element is written with its actual type, which
    /// must be one of the five types listed on ResInfoDetail.
    /// </summary>
    [DataContract] public class RetResDetail : ServerReturn { [DataMember] public ResInfoDetail[] Info; }
    #endregion

    #region Pages and surfaces
    [DataContract] public class GetPageInfo : ClientRequest { [DataMember] public int ResID; }

    /// <summary>
    /// Spots is a dictionary, which the serializer writes as a list of key/value entries and
    /// rebuilds on arrival. A null dictionary arrives as null.
    /// </summary>
    [DataContract]
    public class RetPageInfo : ServerReturn
    {
        [DataMember] public string PathName;
        [DataMember] public int PageNo;
        [DataMember] public int ResType;
        /// <summary>
        /// The contract does not fix the length of the BBox array.
        /// </summary>
        [DataMember] public float[] BBox;
        [DataMember] public string PDLFile;
        [DataMember] public long FileSize;
        [DataMember] public DateTime LastUpdate;
        [DataMember] public string PDFVersion;
        [DataMember] public string SepColor;
        [DataMember] public string SpotUsage;
        [DataMember] public Dictionary<string, float[]> Spots;
    }

    /// <summary>
    /// Rotate is a plain int. The contract does not limit its range.
    /// </summary>
    [DataContract] public class SetPageInfo : ClientRequest { [DataMember] public int ResID; [DataMember] public int Rotate; }
    /// <summary>
    /// Success is an int, not a bool, so a reader tests its value rather than its truth.
    /// </summary>
    [DataContract] public class RetModifyPageInfo : ServerReturn { [DataMember] public int Success; }
    [DataContract] public class GetPageColors : ClientRequest { [DataMember] public string PathName; [DataMember] public int PageNo; }
    /// <summary>
    /// One TypeCode and StartPageNo apply to the whole PageResID list sent with them.
    /// </summary>
    [DataContract] public class SetPageType : ClientRequest { [DataMember] public int TypeCode; [DataMember] public int StartPageNo; [DataMember] public int[] PageResID; }
    [DataContract] public class SetPart : ClientRequest { [DataMember] public string PartName; [DataMember] public int[] PageResID; }
    [DataContract] public class GetPagePreflyStatus : ClientRequest { [DataMember] public int[] ResID; }
    [DataContract] public class RetPagePreflyStatus : ServerReturn { [DataMember] public int[] Status; }
    [DataContract] public class GeneratePreviewRequest : ClientRequest { [DataMember] public string PdfFileName; [DataMember] public int PageNumber; }
    [DataContract] public class GeneratePreviewResponse : ServerReturn { [DataMember] public bool IsSucceed; [DataMember] public string PreviewFileName; [DataMember] public string ThumbnailFileName; }
    /// <summary>
    /// strID carries IDs as strings, while most other ID lists in these messages are int[].
    /// </summary>
    [DataContract] public class HFFileMoveRequest : ClientRequest { [DataMember] public string[] strID; [DataMember] public string strNewPath; }
    [DataContract] public class RetHFFileMove : ServerReturn { [DataMember] public int Value; }
    [DataContract] public class GetNodeSubstituteLog : ClientRequest { [DataMember] public int JobID; [DataMember] public int[] NodeID; }
    [DataContract] public class RetNodeSubstituteLog : ServerReturn { [DataMember] public string[] Log; }
    /// <summary>
    /// strOldList and strNewList are separate arrays, and nothing in the contract ties their
    /// lengths together.
    /// </summary>
    [DataContract] public class PageSubstituteRequest : ClientRequest { [DataMember] public int JobID; [DataMember] public string[] strOldList; [DataMember] public string[] strNewList; [DataMember] public string User; }
    [DataContract] public class GetPageSubstituteLog : ClientRequest { [DataMember] public int JobID; }
    [DataContract] public class ClearPageSubstituteLog : ClientRequest { [DataMember] public int JobID; }
    [DataContract] public class RetPageSubstituteLog : ServerReturn { [DataMember] public string[] Log; }
    [DataContract] public class ChangeCreep : ClientRequest { [DataMember] public int[] ResID; [DataMember] public float Creep; }
    /// <summary>
    /// ColorMode is an int here, while PagePDFDetail.ColorMode is a string.
    /// </summary>
    [DataContract] public class ChangeColor : ClientRequest { [DataMember] public int[] ResID; [DataMember] public int ColorMode; }
    /// <summary>
    /// PreCopyPage and CopyPage carry the same two members, so only the type tells the server which
    /// is meant. RetPreCopyPage returns string names in Overwrites.
    /// </summary>
    [DataContract] public class PreCopyPage : ClientRequest { [DataMember] public int DestNodeID; [DataMember] public int[] PageIDs; }
    [DataContract] public class RetPreCopyPage : ServerReturn { [DataMember] public string[] Overwrites; }
    [DataContract] public class CopyPage : ClientRequest { [DataMember] public int DestNodeID; [DataMember] public int[] PageIDs; }

    /// <summary>
    /// Known to the serializer as the element type of RetSurfaceInfo.Contents, not through the
    /// scan.
    /// </summary>
    [DataContract]
    public class ContentInfo
    {
        [DataMember] public bool IsBlank;
        [DataMember] public string FileName;
        [DataMember] public float Width;
        [DataMember] public float Height;
        [DataMember] public long FileSize;
        [DataMember] public DateTime LastUpdate;
        [DataMember] public int PageNo;
    }

    /// <summary>A spot colour of a catalog: its CMYK values, screen angle and whether it is output.</summary>
    [DataContract]
    public class SpotClient
    {
        /// <summary>
        /// These lowercase field names are the wire names as they stand.
        /// </summary>
        [DataMember] public string name;
        [DataMember] public float c;
        [DataMember] public float m;
        [DataMember] public float y;
        [DataMember] public float k;
        [DataMember] public float angle;
        [DataMember] public bool output;
    }

    [DataContract] public class GetSurfaceInfo : ClientRequest { [DataMember] public int ResID; }

    /// <summary>
    /// Side is sent as a string, not as a bool like SurfaceDetail.isBack.
    /// </summary>
    [DataContract]
    public class RetSurfaceInfo : ServerReturn
    {
        [DataMember] public string SurfacePath;
        [DataMember] public string Side;
        [DataMember] public float Width;
        [DataMember] public float Height;
        [DataMember] public DateTime LastUpdate;
        [DataMember] public ContentInfo[] Contents;
    }

    [DataContract] public class GetDotFileInfo : ClientRequest { [DataMember] public int ResID; }

    /// <summary>
    /// The resolutions are ints and the screening values floats, and BBox is again a string.
    /// </summary>
    [DataContract]
    public class RetDotFileInfo : ServerReturn
    {
        [DataMember] public string PathName;
        [DataMember] public DateTime LastUpdate;
        [DataMember] public string SeparationName;
        [DataMember] public int ResolutionX;
        [DataMember] public int ResolutionY;
        [DataMember] public string BBox;
        [DataMember] public long FileSize;
        [DataMember] public string ScreeningFamily;
        [DataMember] public float Angle;
        [DataMember] public float Frequency;
        [DataMember] public int GrayscaleLevel;
        [DataMember] public float FrequencyPointSize;
        [DataMember] public string TransferCurveSet;
        [DataMember] public string TuneCurveSet;
        [DataMember] public string IntendedCurveSet;
        [DataMember] public string DotGainCurveSet;
    }

    /// <summary>
    /// Known through RetSepInfo.Info. A null Info arrives as null.
    /// </summary>
    [DataContract]
    public class SepInfoResult
    {
        [DataMember] public string PdlFile;
        [DataMember] public float Min;
        [DataMember] public float Max;
        [DataMember] public string[] Colors;
    }

    [DataContract] public class GetSepInfo : ClientRequest { [DataMember] public int PageResID; }
    [DataContract] public class RetSepInfo : ServerReturn { [DataMember] public SepInfoResult Info; }

    /// <summary>
    /// Head, Tail, Step and Group are plain ints here, as Head and Tail are in NodeChain. SepList
    /// and PlaceHolder are single strings, not arrays.
    /// </summary>
    [DataContract]
    public class MergeSepPDF : ClientRequest
    {
        [DataMember] public int PageResID;
        [DataMember] public string PdlFile;
        [DataMember] public string DstFile;
        [DataMember] public int Head;
        [DataMember] public int Tail;
        [DataMember] public int Step;
        [DataMember] public int Group;
        [DataMember] public string SepList;
        [DataMember] public string PlaceHolder;
    }
    #endregion

    #region Nodes
    /// <summary>
    /// Known as RetNodeInfo.Info's type. Parents is an array, so a node may list several parent IDs
    /// or none.
    /// </summary>
    [DataContract]
    public class NodeInfo
    {
        [DataMember] public int NodeID;
        [DataMember] public int[] Parents;
        [DataMember] public int JtpID;
        [DataMember] public int NodeType;
        [DataMember] public int JobNodeID;
        [DataMember] public int JobID;
        [DataMember] public string Alias;
        [DataMember] public float[] BBox;
        [DataMember] public bool Hold;
        /// <summary>
        /// Status is an int, as in ResInfo and ProcInfo.
        /// </summary>
        [DataMember] public int Status;
    }

    [DataContract] public class GetNodeInfo : ClientRequest { [DataMember] public int NodeID; }
    [DataContract] public class RetNodeInfo : ServerReturn { [DataMember] public NodeInfo Info; }
    [DataContract] public class GetNodeList : ClientRequest { [DataMember] public int JobID; }
    [DataContract] public class RetNodeList : ServerReturn { [DataMember] public int[] NodeIDs; }
    [DataContract] public class GetNodeID : ClientRequest { [DataMember] public int JobID; [DataMember] public int JTPID; }
    /// <summary>
    /// NodeChain and NodeChainBreak carry the same five members, so the message type alone decides
    /// which operation is asked for.
    /// </summary>
    [DataContract] public class NodeChain : ClientRequest { [DataMember] public int JobID; [DataMember] public int ParentID; [DataMember] public int ChildID; [DataMember] public int Head; [DataMember] public int Tail; }
    [DataContract] public class NodeChainBreak : ClientRequest { [DataMember] public int JobID; [DataMember] public int ParentID; [DataMember] public int ChildID; [DataMember] public int Head; [DataMember] public int Tail; }
    /// <summary>
    /// Hold is a bool, sent together with the UserID that sets it.
    /// </summary>
    [DataContract] public class NodeHold : ClientRequest { [DataMember] public int NodeID; [DataMember] public bool Hold; [DataMember] public int UserID; }
    [DataContract] public class PositionNode : ClientRequest { [DataMember] public int NodeID; [DataMember] public float[] BBox; }
    [DataContract] public class RenameNode : ClientRequest { [DataMember] public int NodeID; [DataMember] public string Alias; }
    [DataContract] public class SetNodeJTP : ClientRequest { [DataMember] public int NodeID; [DataMember] public int JTPID; }
    /// <summary>
    /// GetNodeProp and SetNodeProp address a property by Name string. The value always travels as a
    /// string, whatever its meaning.
    /// </summary>
    [DataContract] public class GetNodeProp : ClientRequest { [DataMember] public int NodeID; [DataMember] public string Name; }
    [DataContract] public class SetNodeProp : ClientRequest { [DataMember] public int NodeID; [DataMember] public string Name; [DataMember] public string Value; }
    [DataContract] public class GetLine : ClientRequest { [DataMember] public int JobID; [DataMember] public int StartID; [DataMember] public int EndID; }
    /// <summary>
    /// SaveLine repeats GetLine's three members and adds the Content strings.
    /// </summary>
    [DataContract] public class SaveLine : ClientRequest { [DataMember] public int JobID; [DataMember] public int StartID; [DataMember] public int EndID; [DataMember] public string[] Content; }
    [DataContract] public class RetLineInfo : ServerReturn { [DataMember] public string RetStr; }
    [DataContract] public class GetPMPNormalizerOut : ClientRequest { [DataMember] public int ResID; [DataMember] public int JobID; [DataMember] public int NodeID; }
    [DataContract] public class RetPMPNormalizerOut : ServerReturn { [DataMember] public string[] ResList; [DataMember] public int[] ResID; }
    [DataContract] public class GetBackInfo : ClientRequest { [DataMember] public string jtPath; }
    [DataContract] public class RetBackInfo : ServerReturn { [DataMember] public string creator; [DataMember] public string createTime; }
    /// <summary>
    /// StoreAutoCommit sends the same first three members but no PopOut.
    /// </summary>
    [DataContract] public class NodeCommit : ClientRequest { [DataMember] public int NodeID; [DataMember] public int UserID; [DataMember] public int[] ResID; [DataMember] public int PopOut; }
    [DataContract] public class RetNodeCommit : ServerReturn { [DataMember] public int ProcID; }
    [DataContract] public class StoreAutoCommit : ClientRequest { [DataMember] public int NodeID; [DataMember] public int UserID; [DataMember] public int[] ResID; }
    [DataContract] public class CreateComposeNode : ClientRequest { [DataMember] public int JobID; }
    [DataContract] public class RetCreateComposeNode : ServerReturn { [DataMember] public int NodeID; }
    [DataContract] public class AnalyseSurface : ClientRequest { [DataMember] public int NodeID; [DataMember] public int JobID; [DataMember] public int ResID; [DataMember] public int NodeIDInJob; [DataMember] public string SurfaceName; }
    [DataContract] public class RetAnalyseSurface : ServerReturn { [DataMember] public int Result; [DataMember] public int[] PageIDList; }
    /// <summary>
    /// WriteComposeRefIn, WriteRefIn and PDFToolWriteRefIn all carry the same NodeID and ResID
    /// list, distinguished only by type.
    /// </summary>
    [DataContract] public class WriteComposeRefIn : ClientRequest { [DataMember] public int NodeID; [DataMember] public int[] ResID; }
    [DataContract] public class DoCompose : ClientRequest { [DataMember] public int NodeID; [DataMember] public int[] ResID; [DataMember] public string strXmlPathName; }
    [DataContract] public class RetDoCompose : ServerReturn { [DataMember] public int Result; [DataMember] public int ComposeID; [DataMember] public string ComposerPreviewFullName; }
    [DataContract] public class CreateClipNode : ClientRequest { [DataMember] public int JobID; }
    [DataContract] public class RetCreateClipNode : ServerReturn { [DataMember] public int NodeID; }
    [DataContract] public class DoClip : ClientRequest { [DataMember] public int NodeID; [DataMember] public int ResID; [DataMember] public string DesFileName; [DataMember] public float X; [DataMember] public float Y; [DataMember] public float Width; [DataMember] public float Height; }
    [DataContract] public class RetDoClip : ServerReturn { [DataMember] public int Result; }
    [DataContract] public class WriteRefIn : ClientRequest { [DataMember] public int NodeID; [DataMember] public int[] ResID; }
    /// <summary>
    /// CheckExist names the file by SrcResID and DesFileName, while PDFToolCheckExist sends just
    /// FileName.
    /// </summary>
    [DataContract] public class CheckExist : ClientRequest { [DataMember] public int NodeID; [DataMember] public int SrcResID; [DataMember] public string DesFileName; }
    [DataContract] public class RetCheckExist : ServerReturn { [DataMember] public int FileExist; }
    #endregion

    #region JTPs and their parameters
    [DataContract] public class GetJTPParam : ClientRequest { [DataMember] public int JTPID; [DataMember] public int NodeID; }
    [DataContract] public class RetJTPParam : ServerReturn { [DataMember] public string[] Content; }
    /// <summary>
    /// SetJTPParam and SetJTPParamTemp carry the same members, so only the type separates them.
    /// </summary>
    [DataContract] public class SetJTPParam : ClientRequest { [DataMember] public int NodeID; [DataMember] public string[] Content; }
    [DataContract] public class SetJTPParamTemp : ClientRequest { [DataMember] public int NodeID; [DataMember] public string[] Content; }
    [DataContract] public class GetParamTplList : ClientRequest { [DataMember] public int JTPID; }
    [DataContract] public class RetParamTplList : ServerReturn { [DataMember] public string[] TplNameList; }
    [DataContract] public class GetJTPParamTpl : ClientRequest { [DataMember] public int JTPID; [DataMember] public string TplName; }
    [DataContract] public class SaveJTPParamTpl : ClientRequest { [DataMember] public int JTPID; [DataMember] public string TplName; [DataMember] public string[] Content; }
    [DataContract] public class DeleteJTPParamTpl : ClientRequest { [DataMember] public int JTPID; [DataMember] public string TplName; }
    /// <summary>
    /// isUpdate is lowercase on the wire, as declared.
    /// </summary>
    [DataContract] public class LoadJTPProps : ClientRequest { [DataMember] public int JTPID; [DataMember] public bool isUpdate; }
    [DataContract] public class RetJTPProps : ServerReturn { [DataMember] public string Props; }
    [DataContract] public class WhitePointMsg : ClientRequest { [DataMember] public int JTPID; [DataMember] public string DeviceName; [DataMember] public string ColorSolutionPath; }
    [DataContract] public class RetWhitePoint : ServerReturn { [DataMember] public float[] Value; }
    [DataContract] public class ConnectPortal : ClientRequest { [DataMember] public int JobID; [DataMember] public int PortalID; }
    [DataContract] public class ListPortal : ClientRequest { }
    [DataContract] public class RetListPortal : ServerReturn { [DataMember] public int[] Portal; [DataMember] public int[] RealNode; }
    [DataContract] public class AddPortal : ClientRequest { [DataMember] public int NodeID; }
    [DataContract] public class DelPortal : ClientRequest { [DataMember] public int NodeID; }
    [DataContract] public class GetConnectPortalID : ClientRequest { [DataMember] public int ConnectNodeID; }

    /// <summary>
    /// The enum has no member for 0. A ControlJTP whose Code is left at its default therefore names
    /// no member and cannot be serialized, so Code must be set to Run or Stop before sending.
    /// </summary>
    public enum ControlJTPCode { Run = 1, Stop = 2 }

    [DataContract] public class ControlJTP : ClientRequest { [DataMember] public ControlJTPCode Code; [DataMember] public int JTPID; }
    #endregion

    #region Processes
    /// <summary>
    /// Canceled, Error and Finished are ints, not bools. SubmitTime and EndTime are longs, not
    /// DateTime values.
    /// </summary>
    [DataContract]
    public class ProcInfo
    {
        [DataMember] public int ProcID;
        [DataMember] public int NodeID;
        [DataMember] public int JTPID;
        [DataMember] public int JobID;
        [DataMember] public int SubmitMode;
        [DataMember] public long SubmitTime;
        [DataMember] public long EndTime;
        [DataMember] public int Priority;
        [DataMember] public int Status;
        [DataMember] public int Canceled;
        [DataMember] public int Error;
        [DataMember] public int Finished;
    }

    [DataContract] public class GetChildrenProcesses : ClientRequest { [DataMember] public int ParentProcID; }
    [DataContract] public class RetChildrenProcesses : ServerReturn { [DataMember] public ProcInfo[] ProcInfos; }
    [DataContract] public class GetProcessState : ClientRequest { [DataMember] public int JobID; [DataMember] public int ProcessID; [DataMember] public int Type; }
    /// <summary>
    /// CancleTag is spelled as it stands, and the wire name follows it.
    /// </summary>
    [DataContract] public class RetProcessState : ServerReturn { [DataMember] public int FinishTag; [DataMember] public int CancleTag; [DataMember] public int ErrorTag; }
    #endregion

    #region Jobs, archives and files
    [DataContract] public class DestroyJob : ClientRequest { [DataMember] public int JobID; }
    [DataContract] public class PathLocal : ClientRequest { [DataMember] public string UncPath; }
    [DataContract] public class RetPathLocal : ServerReturn { [DataMember] public string LocalPath; }
    [DataContract] public class BackupingJob : ClientRequest { [DataMember] public int JobID; [DataMember] public string saveDir; }
    [DataContract] public class NodeResInfo : ClientRequest { [DataMember] public int JobID; [DataMember] public string ResFilePath; }
    /// <summary>
    /// FileName is a char array. The serializer writes each char as its numeric value, not as one
    /// string.
    /// </summary>
    [DataContract] public class BackupRet : ServerReturn { [DataMember] public bool Sucessed; [DataMember] public char[] FileName; }
    /// <summary>
    /// NodeJTPMap is a list of int arrays, written as nested arrays. The contract does not fix the
    /// length of each inner array.
    /// </summary>
    [DataContract] public class RestoringJob : ClientRequest { [DataMember] public int JobID; [DataMember] public string ResFilePath; [DataMember] public int OldJObID; [DataMember] public List<int[]> NodeJTPMap; }
    /// <summary>
    /// Restore46Job carries the same NodeJTPMap shape as RestoringJob, plus a SkeletonFile path.
    /// </summary>
    [DataContract] public class Restore46Job : ClientRequest { [DataMember] public int JobID; [DataMember] public List<int[]> NodeJTPMap; [DataMember] public string SkeletonFile; }
    [DataContract] public class RestoreRet : ServerReturn { [DataMember] public bool Successed; }
    [DataContract] public class BackupMarks : ClientRequest { [DataMember] public string path; }
    [DataContract] public class ZipRequest : ClientRequest { [DataMember] public int NodeID; [DataMember] public int ProcID; [DataMember] public int JobID; [DataMember] public int ResIn; [DataMember] public string PathName; }
    [DataContract] public class RetZipRequest : ServerReturn { [DataMember] public bool ZipOk; }
    /// <summary>
    /// These member names are lowercase on the wire, as declared.
    /// </summary>
    [DataContract] public class AddInxFile : ClientRequest { [DataMember] public string path; [DataMember] public string name; [DataMember] public int jobID; [DataMember] public int nodeID; [DataMember] public string parameter; }
    [DataContract] public class AddGDIFile : ClientRequest { [DataMember] public string FileName; [DataMember] public int jobID; [DataMember] public string parameter; }
    [DataContract] public class RetAddGDIFile : ServerReturn { [DataMember] public int ID; }
    [DataContract] public class Office2PSInfo : ClientRequest { [DataMember] public string strOfficeFile; [DataMember] public string strPrinterName; [DataMember] public string strTmpFileName; }

    /// <summary>
    /// Known as RetListFileItems.FileInfos' element type.
    /// </summary>
    [DataContract]
    public class FileItemInfo
    {
        [DataMember] public string FileName;
        [DataMember] public long Size;
        [DataMember] public DateTime DateModified;
    }

    [DataContract] public class ListFileItems : ClientRequest { [DataMember] public string[] PathName; }
    [DataContract] public class RetListFileItems : ServerReturn { [DataMember] public FileItemInfo[] FileInfos; }
    #endregion

    #region Marks
    [DataContract] public class GetMarkID : ClientRequest { [DataMember] public string MarkFileName; }
    [DataContract] public class AddMark : ClientRequest { [DataMember] public int ResID; [DataMember] public string MarkName; }
    [DataContract] public class DeleteMark : ClientRequest { [DataMember] public int MarkResID; }
    [DataContract] public class ResJobMapRequest : ClientRequest { [DataMember] public int ResID; }
    [DataContract] public class ResJobMapResponse : ServerReturn { [DataMember] public string CustomMarkName; [DataMember] public string[] RelatedJobNames; }
    #endregion

    #region Stores
    /// <summary>
    /// Index is a byte, so it holds only 0 to 255, as does UpdateStoreReq.Index.
    /// </summary>
    [DataContract]
    public class StoreInfo
    {
        [DataMember] public int StoreID;
        [DataMember] public int JobID;
        [DataMember] public string Path;
        [DataMember] public string Name;
        [DataMember] public string Creator;
        [DataMember] public string Description;
        [DataMember] public DateTime CreateTime;
        [DataMember] public byte Index;
    }

    /// <summary>
    /// StoredCount is a short, which bounds it to 32767.
    /// </summary>
    [DataContract]
    public class StoreResourceInfo
    {
        [DataMember] public int StoreResourceID;
        [DataMember] public int StoreID;
        [DataMember] public int JobID;
        [DataMember] public int ResID;
        [DataMember] public string FileName;
        [DataMember] public string FilePath;
        [DataMember] public long FileSize;
        [DataMember] public string SimplifiedName;
        [DataMember] public DateTime ModifiedTime;
        [DataMember] public int PageNo;
        [DataMember] public float Width;
        [DataMember] public float Height;
        [DataMember] public string ColorSpace;
        [DataMember] public string StoredUser;
        [DataMember] public DateTime StoredTime;
        [DataMember] public short StoredCount;
        [DataMember] public int Type;
        [DataMember] public int Status;
        [DataMember] public DateTime Version;
        [DataMember] public int ParentID;
    }

    [DataContract] public class AddStoreReq : ClientRequest { [DataMember] public int JobID; [DataMember] public string Name; [DataMember] public string Creator; [DataMember] public string Description; }
    [DataContract] public class DeleteStoreReq : ClientRequest { [DataMember] public int StoreID; }
    /// <summary>
    /// Index here has the same byte range as StoreInfo.Index.
    /// </summary>
    [DataContract] public class UpdateStoreReq : ClientRequest { [DataMember] public int StoreID; [DataMember] public string Description; [DataMember] public byte Index; }
    [DataContract] public class GetStoreListReq : ClientRequest { [DataMember] public int JobID; }
    [DataContract] public class FindStoreByNameReq : ClientRequest { [DataMember] public int JobID; [DataMember] public string Name; }
    [DataContract] public class FindStoreByIDReq : ClientRequest { [DataMember] public int StoreID; }
    [DataContract] public class VerifyStoreReq : ClientRequest { [DataMember] public int StoreID; }
    [DataContract] public class RetStoreInfo : ServerReturn { [DataMember] public StoreInfo Info; }
    [DataContract] public class RetStoreListInfo : ServerReturn { [DataMember] public StoreInfo[] Infos; }
    [DataContract] public class RetVerifyStore : ServerReturn { [DataMember] public int VerifyResult; }
    /// <summary>
    /// ResID is a list, so one request adds several resources to the store.
    /// </summary>
    [DataContract] public class AddStoreRes : ClientRequest { [DataMember] public int JobID; [DataMember] public int StoreID; [DataMember] public int[] ResID; [DataMember] public string StoredUser; }
    [DataContract] public class DeleteStoreRes : ClientRequest { [DataMember] public int[] StoreResourceID; }
    [DataContract] public class EmptyStoreRes : ClientRequest { [DataMember] public int JobID; [DataMember] public int StoreID; }
    [DataContract] public class ListStoreRes : ClientRequest { [DataMember] public int JobID; [DataMember] public int StoreID; }
    [DataContract] public class RetListStoreRes : ServerReturn { [DataMember] public StoreResourceInfo[] StoreResources; }
    [DataContract] public class FindStoreRes : ClientRequest { [DataMember] public int JobID; [DataMember] public int StoreID; [DataMember] public int[] ResID; }
    /// <summary>
    /// Overwrites is an int array here, while RetPreCopyPage returns string names.
    /// </summary>
    [DataContract] public class RetFindStoreRes : ServerReturn { [DataMember] public int[] Overwrites; }
    [DataContract] public class FindJobResByID : ClientRequest { [DataMember] public int JobID; [DataMember] public int ResID; }
    /// <summary>
    /// These four members repeat the ResInfo fields of the same names and types.
    /// </summary>
    [DataContract] public class RetFindJobResByID : ServerReturn { [DataMember] public int Type; [DataMember] public DateTime Version; [DataMember] public int ParentID; [DataMember] public int Status; }
    #endregion

    #region PDF tool
    /// <summary>
    /// Result and Message are the only members.
    /// </summary>
    [DataContract] public class PDFToolResponse : ServerReturn { [DataMember] public int Result; [DataMember] public string Message; }
    [DataContract] public class CreatePDFToolNode : ClientRequest { [DataMember] public int JobID; }
    [DataContract] public class RetCreatePDFToolNode : ServerReturn { [DataMember] public int NodeID; }
    [DataContract] public class PDFToolWriteRefIn : ClientRequest { [DataMember] public int NodeID; [DataMember] public int[] ResID; }
    [DataContract] public class PDFToolCheckExist : ClientRequest { [DataMember] public int NodeID; [DataMember] public string FileName; }
    [DataContract] public class PDFToolRetCheckExist : ServerReturn { [DataMember] public int FileExist; }

    /// <summary>
    /// PDFToolPageRequest is concrete, so the scan lists it as well as its two subclasses.
    /// </summary>
    [DataContract]
    public class PDFToolPageRequest : ClientRequest
    {
        [DataMember] public int JobID;
        [DataMember] public int NodeID;
        [DataMember] public int ResID;
        [DataMember] public bool IsSurface;
        [DataMember] public string PdfName;
        [DataMember] public string PdfDstPath;
        [DataMember] public string PDFFileName;
        [DataMember] public string PageRange;
        [DataMember] public int PageNo;
        [DataMember] public string Pwd;
    }

    /// <summary>
    /// The page sizes and the CTM travel as strings here, while TranslatePageRequest sends its
    /// sizes as floats.
    /// </summary>
    [DataContract]
    public class MergePageRequest : ClientRequest
    {
        [DataMember] public int JobID;
        [DataMember] public int NodeID;
        [DataMember] public int MainPageResID;
        [DataMember] public int MergePageResID;
        [DataMember] public bool MainPageIsSurface;
        [DataMember] public bool MergePageIsSurface;
        [DataMember] public string MainName;
        [DataMember] public string MergeName;
        [DataMember] public string NewName;
        [DataMember] public string NewFile;
        [DataMember] public string MainPDFFileName;
        [DataMember] public string SubPDFFileName;
        [DataMember] public int MainPageNo;
        [DataMember] public int MergePageNo;
        [DataMember] public string MainPageSize;
        [DataMember] public string MovePageSizeToMain;
        [DataMember] public string MovePageSizeToMerge;
        [DataMember] public string MovePageCTM;
    }

    /// <summary>
    /// A RotateZoomPageRequest is written as the ten PDFToolPageRequest members first, then
    /// HorSize, Rotate and VerSize in ordinal order.
    /// </summary>
    [DataContract] public class RotateZoomPageRequest : PDFToolPageRequest { [DataMember] public float HorSize; [DataMember] public float VerSize; [DataMember] public int Rotate; }
    /// <summary>
    /// SplitPageRequest adds four floats after the inherited members in the same way.
    /// </summary>
    [DataContract] public class SplitPageRequest : PDFToolPageRequest { [DataMember] public float Width; [DataMember] public float Height; [DataMember] public float OverlapX; [DataMember] public float OverlapY; }

    /// <summary>
    /// Unlike the PDFToolPageRequest family, this request derives straight from ClientRequest and
    /// repeats JobID, NodeID, ResID and IsSurface itself.
    /// </summary>
    [DataContract]
    public class TranslatePageRequest : ClientRequest
    {
        [DataMember] public int JobID;
        [DataMember] public int NodeID;
        [DataMember] public int ResID;
        [DataMember] public bool IsSurface;
        [DataMember] public string SrcPDFFileName;
        [DataMember] public string DstName;
        [DataMember] public float SrcPageSizeX;
        [DataMember] public float SrcPageSizeY;
        [DataMember] public float DstPageSizeX;
        [DataMember] public float DstPageSizeY;
        [DataMember] public float Src2DstX;
        [DataMember] public float Src2DstY;
    }

    /// <summary>
    /// DelRegion is a single string, while the source page size is sent as two floats.
    /// </summary>
    [DataContract]
    public class DeleteRegionRequest : ClientRequest
    {
        [DataMember] public int JobID;
        [DataMember] public int NodeID;
        [DataMember] public int ResID;
        [DataMember] public bool IsSurface;
        [DataMember] public string SrcPDFFileName;
        [DataMember] public string DstName;
        [DataMember] public string DelRegion;
        [DataMember] public float SrcPageSizeX;
        [DataMember] public float SrcPageSizeY;
    }

    [DataContract] public class GetStampUsersRequest : ClientRequest { [DataMember] public int UserType; }
    /// <summary>
    /// Two name and password pairs travel side by side as plain string members.
    /// </summary>
    [DataContract] public class GetStampListRequest : ClientRequest { [DataMember] public string Name1; [DataMember] public string Pass1; [DataMember] public string Name2; [DataMember] public string Pass2; }

    /// <summary>
    /// IsRepeat is an int, not a bool, and is sent with Times and Minutes.
    /// </summary>
    [DataContract]
    public class StampPdfExRequest : ClientRequest
    {
        [DataMember] public int JobID;
        [DataMember] public int NodeID;
        [DataMember] public int ResID;
        [DataMember] public bool IsSurface;
        [DataMember] public string Name1;
        [DataMember] public string Pass1;
        [DataMember] public string Name2;
        [DataMember] public string Pass2;
        [DataMember] public string PdfName;
        [DataMember] public string PdfDstPath;
        [DataMember] public string PdfFileName;
        [DataMember] public int PageNo;
        [DataMember] public string StampIDs;
        [DataMember] public string StampXywhs;
        [DataMember] public int IsRepeat;
        [DataMember] public int Times;
        [DataMember] public int Minutes;
    }

    /// <summary>
    /// These three requests carry no members, so the type name alone is the request.
    /// </summary>
    [DataContract] public class GetProgPathRequest : ClientRequest { }
    [DataContract] public class GetTplListRequest : ClientRequest { }
    [DataContract] public class GetTplPathRequest : ClientRequest { }

    /// <summary>
    /// SubmitJobRequest repeats the PDFToolPageRequest fields without deriving from it, and adds
    /// TplName, ShowMode and a float start point.
    /// </summary>
    [DataContract]
    public class SubmitJobRequest : ClientRequest
    {
        [DataMember] public int JobID;
        [DataMember] public int NodeID;
        [DataMember] public int ResID;
        [DataMember] public bool IsSurface;
        [DataMember] public string PdfName;
        [DataMember] public string PdfDstPath;
        [DataMember] public string PdfFileName;
        [DataMember] public int PageNo;
        [DataMember] public string TplName;
        [DataMember] public string Pwd;
        [DataMember] public int ShowMode;
        [DataMember] public float StartX;
        [DataMember] public float StartY;
    }

    [DataContract] public class DeleteTplRequest : ClientRequest { [DataMember] public string TplName; }
    [DataContract] public class GetTplPreviewSizeRequest : ClientRequest { [DataMember] public string TplName; }
    [DataContract] public class GetStampInfoRequest : ClientRequest { [DataMember] public int JobID; [DataMember] public string FileName; [DataMember] public int ImposFlag; }
    #endregion

    #region Licence
    /// <summary>
    /// The licence requests all carry no members, so each is told apart by its type name alone.
    /// </summary>
    [DataContract] public class CheckEncryptRequest : ClientRequest { }
    [DataContract] public class RetCheckEncrypt : ServerReturn { [DataMember] public int ID; }
    [DataContract] public class DongleIDMsg : ClientRequest { }
    [DataContract] public class RetDongleID : ServerReturn { [DataMember] public int dongleID; }
    [DataContract] public class DongleLimitMsg : ClientRequest { }
    /// <summary>
    /// RetDongleLimit and RetDongleVerify both carry a single strDate string, lowercase as
    /// declared.
    /// </summary>
    [DataContract] public class RetDongleLimit : ServerReturn { [DataMember] public string strDate; }
    [DataContract] public class DongleVerifyMsg : ClientRequest { }
    [DataContract] public class RetDongleVerify : ServerReturn { [DataMember] public string strDate; }
    [DataContract] public class ComposeDongleCheck : ClientRequest { }
    [DataContract] public class RetComposeDongleCheck : ServerReturn { [DataMember] public int Result; }
    #endregion

    /// <summary>The return of a request that answers nothing.</summary>
    [DataContract] public class ServerNoReturn : ServerReturn { }

    /// <summary>The fault the server sends when a request fails: its error code and message.</summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Beldevo.Elecroc.Client")]
    public class ServerFault
    {
        /// <summary>
        /// ServerFault's contract namespace is fixed by its attribute rather than taken from its
        /// CLR namespace, so moving the class leaves its wire name unchanged. It derives from
        /// neither base and is outside the scan.
        /// </summary>
        [DataMember] public int ErrorCode;
        [DataMember] public string Message;
    }

    /// <summary>
    /// CreateJTPNode sends a JobID and JTPID, and RetCreateJTPNode answers with the new NodeID.
    /// </summary>
    [DataContract] public class CreateJTPNode : ClientRequest { [DataMember] public int JobID; [DataMember] public int JTPID; }
    [DataContract] public class RetCreateJTPNode : ServerReturn { [DataMember] public int NodeID; }
}

namespace Elecroc.Client.PreviewSession
{
    using Beldevo.Brabetra.Client.Contract;

    // The messages of the server's TIFF preview sessions.
    [DataContract] public class NewSession : ClientRequest { [DataMember] public string TiffName; [DataMember] public string TiffPath; }
    /// <summary>
    /// These messages take their default contract namespace from Elecroc.Client.PreviewSession, not
    /// from Beldevo.Brabetra.Client. The scan still finds them because they sit in the same
    /// assembly as ClientRequest.
    /// </summary>
    [DataContract] public class IsSessionChanged : ClientRequest { [DataMember] public int SessionID; }
    [DataContract] public class GetDotProp : ClientRequest { [DataMember] public int SessionID; }
    [DataContract] public class GetThumbProp : ClientRequest { [DataMember] public int SessionID; [DataMember] public int ResXY; [DataMember] public int StripHeight; }
    /// <summary>
    /// Ordinal ordering writes this return as Colors, PixelX, PixelY. Colors is a dictionary of
    /// float arrays keyed by name.
    /// </summary>
    [DataContract] public class RetDotProp : ServerReturn { [DataMember] public int PixelX; [DataMember] public int PixelY; [DataMember] public Dictionary<string, float[]> Colors; }
    [DataContract] public class SelectColors : ClientRequest { [DataMember] public int SessionID; [DataMember] public string[] Colors; }
    [DataContract] public class SetSpotCMYK : ClientRequest { [DataMember] public int SessionID; [DataMember] public Dictionary<string, float[]> Colors; }
    /// <summary>
    /// Rect is an int array whose length the contract does not fix.
    /// </summary>
    [DataContract] public class CreateDotImage : ClientRequest { [DataMember] public int SessionID; [DataMember] public int[] Rect; }
    [DataContract] public class CreateThumbImage : ClientRequest { [DataMember] public int SessionID; [DataMember] public int ResXY; [DataMember] public int[] Rect; }
    /// <summary>
    /// ComposeThumbImg names its TIFF by path, not by SessionID, unlike the other session messages.
    /// </summary>
    [DataContract] public class ComposeThumbImg : ClientRequest { [DataMember] public string TiffPathName; [DataMember] public string DestPath; [DataMember] public string ThumbName; [DataMember] public string[] Colors; }
}
