/*
 * Holds the numeric JTP type codes, a wrapper over a DB.JTP row, and extension methods that load
 * rows from a DBContext and submit job nodes to an IOperService. A full submission goes through
 * the Submit overloads in order: the resource overload looks up a JdfWrapper for the node's
 * JtpType and lets it prepare the node's parameter XML. Meanwhile it holds a lock and temporarily
 * overrides JdfWrapper's static page settings. The XML overload then stamps job and node IDs onto
 * that element, and the service's own Submit sends it by job ID.
 */
#region 命名空间
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml;
using System.Diagnostics;
using System.Net.Sockets;
using System.Linq;

using Beldevo.Collections;
using Beldevo.Brabetra.DB;

#endregion

namespace Beldevo.Brabetra.JTP
{
    /// <summary>
    /// JTP类型
    /// </summary>
    public class JTPTypeID
    {
        /// <summary>
        /// Codes are not unique: Preview and PDFPreview are both 25, so a C# switch over these
        /// constants cannot use both as case labels. The HotFolder codes are negative.
        /// </summary>
        public const int HotFolder2 = -4;
        public const int Replate = 14;   //拉版软件
        public const int Normalizer = 100; //归档软件
        public const int Impose = 9;       //拼大版软件
        public const int PdfMerge = 42;	//拼报软件
        public const int Preflight = 16;	//Pdf igen preflight软件
        public const int DataExport = 40; //业务数据导出
        public const int Export = 41;
        public const int Tiff8bit = 47; //IMG输出
        public const int Preview = 25; //pdf生成图片
        public const int VerifyGen = 45;
        public const int DoVerify = 46;
        public const int OutputEPS = 43;
        public const int DoubleBurn = 20;   //双面刻录软件
        public const int PDFTools = 19; //文件处理工具包软件
        public const int HotFolder = -1; //HotFolder
        public const int Composer = 401;
        public const int Clipper = 301;
        public const int TiffExport = 44;
        public const int Print = 160; //黑白打印设备
        public const int ColorPrint = 161; //彩色打印设备
        public const int Screen = 162; //丝网专色设备
        public const int PEPScreen = 163;
        public const int Proof = 164;
        public const int Proof2 = 165; //数码打样设备
        public const int DeviceOutput = 166;
        public const int PDFPreview = 25;	//PDF的JTP生成拼大版前图片列表
        public const int Trap = 18;				//PDFIGTrap软件
        public const int BeldevoTrap = 17;		//方正Trap软件
        public const int BeldevoPreflight = 15;	//方正Preflight软件
        public const int PDFDecrypt = 49;
        public const int PDFInk = 34;	//PDF的JTP获得油墨
        public const int ClipMargin = 22;//2008/5/16,clip0边加边界
        public const int PDFColor = 54;	//对PDF的颜色替换
        public const int GenCIP = 29;	//从PS文件中生成CIP数据
        public const int GenInk = 28;	//从油墨文件的JTP获得油墨信息
        public const int DropResolution = 64;
        public const int NewImpose = 69; //方正大版
        public const int InkSaveReport = 240;
        public const int NewPrint = 241;
        public const int NewColorPrint = 242;
        public const int OCEK6250 = 167; //OCEK6250打印设备
        public const int FZP5200 = 168; //FZP5200打印设备
        public const int HPIndigo = 169; //HPIndigo 打印设备
        public const int FZC7000 = 170; //FZC7000和FZC7800 打印设备
        public const int OceK135 = 171; //OCEK135 打印设备
        public const int OceK2110 = 172; //OCEK2110 打印设备
        public const int Bizhub = 173; //BIZHUB 打印设备
        public const int LSerial = 174; //理光打印设备
        public const int OKIC910 = 175; //OKI-C910 打印设备
        public const int KM1060 = 176; //KM-1060 打印设备
        public const int BarCode = 71; //BarCode
        public const int PageNumber = 82;
        public const int Marker = 83; //方正大版标识设个节点
        public const int FZV5200 = 177;
    }

    /// <summary>
    /// JTP对象
    /// </summary>
    public class JTPClass : IEquatable<JTPClass>, ICloneable
    {
        /// <summary>
        /// Hashing and equality both go through the wrapped row, so two wrappers around the same
        /// DBRow count as equal.
        /// </summary>
        public override int GetHashCode()
        {
            return DBRow.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(obj, this))
                return true;

            JTPClass o = obj as JTPClass;
            if (o == null)
                return false;

            return Equals(o);
        }

        /// <summary>
        /// Expects a non-null argument; the object overload screens out null and non-JTPClass
        /// values before reaching here.
        /// </summary>
        public bool Equals(JTPClass other)
        {
            return this.DBRow == other.DBRow;
        }

        public JTPClass(DB.JTP jtp)
        {
            DBRow = jtp;
        }

        /// <summary>
        /// Every property below reads and writes straight through this row, so changes are not
        /// buffered in the wrapper.
        /// </summary>
        public DB.JTP DBRow { get; set; }
        public int JTPID { get { return DBRow.JTPID; } }
        /// <summary>
        /// String getters strip trailing whitespace while setters store the value unchanged, so a
        /// value read back can be shorter than the one written.
        /// </summary>
        public string JTPName { get { return DBRow.JTPName.TrimEnd(); } set { DBRow.JTPName = value; } }
        public byte JTPType  { get { return DBRow.JTPType;  } set { DBRow.JTPType = value; } }
        public string JTPVersion { get { return DBRow.JTPVersion.TrimEnd(); } set { DBRow.JTPVersion = value; } }
        public string MachineName { get { return DBRow.MachineName.TrimEnd(); } set { DBRow.MachineName = value; } }
        public Guid WorkCLSID { get { return DBRow.WorkCLSID; } set { DBRow.WorkCLSID = value; } }
        public Guid SetUpCLSID { get { return DBRow.SetUpCLSID; } set { DBRow.SetUpCLSID = value; } }
        public byte JTPStatus { get { return DBRow.JTPStatus; } set { DBRow.JTPStatus = value; } }
        public string ErrDes { get { return DBRow.ErrDes.TrimEnd(); } set { DBRow.ErrDes = value; } }
        public string XMLName { get { return DBRow.XMLName.TrimEnd(); } set { DBRow.XMLName = value; } }
        public string XMLLoc { get { return DBRow.XMLLoc.TrimEnd(); } set { DBRow.XMLLoc = value; } }
        public string UnitDes { get { return DBRow.UnitDes.TrimEnd(); } set { DBRow.UnitDes = value; } }
        public string Users { get { return DBRow.Users.TrimEnd(); } set { DBRow.Users = value; } }

        /// <summary>
        /// Joins the two parts with no separator, so XMLLoc must already end in one: "C:\jtp\" plus
        /// "a.xml" gives "C:\jtp\a.xml".
        /// </summary>
        public string XmlPathName { get { return XMLLoc + XMLName; } }

        /// <summary>
        /// A null column reads as 0 here and in BalanceID, so 0 and "not set" cannot be told apart.
        /// </summary>
        public int UseBalance { get { return DBRow.usebalance ?? 0; } set { DBRow.usebalance = value;} }
        public int BalanceID { get { return DBRow.BalanceID ?? 0; } set { DBRow.BalanceID = value; } }

        /// <summary>
        /// The clone wraps the same DBRow, so each initializer writes back into the shared row.
        /// String fields come back trimmed, which strips trailing spaces from the row itself.
        /// Afterwards, changes through either wrapper show in both.
        /// </summary>
        public object Clone()
        {
            return new JTPClass(DBRow)
            {
                BalanceID = BalanceID,
                ErrDes = ErrDes,
                JTPName = JTPName,
                JTPType = JTPType,
                JTPVersion = JTPVersion,
                MachineName = MachineName,
                JTPStatus = JTPStatus,
                UseBalance = UseBalance,
                XMLLoc = XMLLoc,
                XMLName = XMLName,
                WorkCLSID = WorkCLSID,
                SetUpCLSID = SetUpCLSID
            };
        }
    }

    /// <summary>
    /// 不存在的JTP
    /// </summary>
    [Serializable]
    public class EJTPMissing : Exception
    {
        /// <summary>
        /// The ID is kept in Data rather than the message, so it travels with the exception and
        /// JTPID can read it back.
        /// </summary>
        public EJTPMissing(int jtpID)
        {
            Data["JTPID"] = jtpID;
        }

        public int JTPID { get { return (int)Data["JTPID"]; } }
    }

    /// <summary>
    /// JTP的数据访问类
    /// </summary>
    public static class JTPExtension
    {
        /// <summary>
        /// Guards JdfWrapper's static PageRange, PageSplit and ExportInx, which Submit overrides
        /// for one preparation at a time.
        /// </summary>
        private static readonly object jdfSettingsLock = new object();

        public static JTPClass WrapJTP(this DB.JTP jtp)
        {
            return new JTPClass(jtp);
        }

        public static JTPClass AddJTP(this DBContext db)
        {
            // InsertOnSubmit only queues the new row on the context; it is not stored until the
            // context submits changes, and until then its fields hold defaults.
            DB.JTP t = new DB.JTP();
            db.Context.JTPs.InsertOnSubmit(t);
            return t.WrapJTP();
        }

        public static JTPClass[] LoadJTP(this DBContext db)
        {
            return db.AllJTP().Select(o => o.WrapJTP()).ToArray();
        }

        /// <summary>
        /// Throws EJTPMissing for an unknown ID; TryLoadJTP below is the variant that returns null
        /// instead.
        /// </summary>
        public static JTPClass LoadJTP(this DBContext db, int jtpID)
        {
            DB.JTP jtp = db.JTPFromID(jtpID);
            if (jtp == null)
                throw new EJTPMissing(jtpID);

            return jtp.WrapJTP();
        }

        public static JTPClass TryLoadJTP(this DBContext db, int jtpID)
        {
            DB.JTP jtp = db.JTPFromID(jtpID);
            if (jtp == null)
                return null;

            return jtp.WrapJTP();
        }

        public static int Submit(
            this IOperService obj,
            Process.IJTPNode node, IEnumerable<Stock.IResource> res,
            int prior,
            params string[] extension)
        {
            // Same as the overload below with an empty comment.
            return obj.Submit(node, res, prior, string.Empty, extension);
        }

        public static int Submit(
            this IOperService obj,
            Process.IJTPNode node, IEnumerable<Stock.IResource> res,
            int Priority, string Comment,
            params string[] extension)
        {
            // The packager is keyed by JTP type code, so each node gets the JdfWrapper subclass
            // registered for its own type.
            var b = ExtPoint.Services.Find<Collections.IKeyedPackager<int, Jdf.JdfWrapper>>();
            Jdf.JdfWrapper jdf = b.Make((int)node.JtpType);
            XmlElement xml = node.Parameter;

            lock (jdfSettingsLock)
            {
                // Current values are saved before any override so the finally block can put them
                // back even if int.Parse or PrepareCommit throws.
                var pageRange = Jdf.JdfWrapper.PageRange;
                var pageSplit = Jdf.JdfWrapper.PageSplit;
                var exportInx = Jdf.JdfWrapper.ExportInx;
                try
                {
                    if (extension != null && extension.Length > 0)
                    {
                        // When extension is non-empty it needs at least two items, and the second must
                        // parse as an integer or int.Parse throws. These values are static, so they are
                        // set only while this document is prepared and then restored.
                        Jdf.JdfWrapper.PageRange = extension[0];
                        Jdf.JdfWrapper.PageSplit = int.Parse(extension[1]);
                        // With exactly two items, e.g. {"1-8", "2"}, PageRange becomes "1-8",
                        // PageSplit 2 and ExportInx null.
                        Jdf.JdfWrapper.ExportInx = extension.Length > 2 ? extension[2] : null;
                    }

                    // The same xml element is passed on to Submit afterwards, so whatever
                    // PrepareCommit writes into it is what gets sent.
                    jdf.PrepareCommit(xml, res);
                }
                finally
                {
                    Jdf.JdfWrapper.PageRange = pageRange;
                    Jdf.JdfWrapper.PageSplit = pageSplit;
                    Jdf.JdfWrapper.ExportInx = exportInx;
                }
            }
            // Sending happens after the lock is released, so only preparation is serialized.
            return obj.Submit(node, xml, Priority, Comment);
        }

        public static int Submit(this IOperService obj, Process.IJTPNode node, XmlElement xml)
        {
            // Defaults to priority 60 and an empty comment.
            return obj.Submit(node, xml, 60, string.Empty);
        }

        public static int Submit(this IOperService obj, Process.IJTPNode node, XmlElement xml, int Priority, string Comment)
        {
            // The element must have a direct JDF child and node.JtpID must have a value; otherwise
            // the attribute calls below throw.
            XmlElement jdf = (XmlElement)xml.SelectSingleNode("JDF");
            xml.SetAttribute("JobID", node.NodeJob().JobName);
            xml.SetAttribute("JobNumber", node.NodeJob().DBRow.JobBillNo.Trim());
            xml.SetAttribute("ID", "Node" + node.ID);
            // For JtpID 9 and JobNodeID 12 this gives the JDF element the ID "JTP9_12", while the
            // outer element gets "Node" plus the node ID.
            jdf.SetAttribute("ID", string.Format("JTP{0}_{1}", node.JtpID.Value, node.JobNodeID));
            return obj.Submit(node.JobID, xml, Priority, Comment);
        }

        /// <summary>
        /// Any load failure, including a missing file, becomes the same generic exception, and the
        /// original error is not attached as its inner exception.
        /// </summary>
        public static XmlElement LoadParamFile(string xmlFilePath)
        {
            var doc = new XmlDocFile();

            try
            {
                doc.Load(xmlFilePath);
            }
            catch
            {
                throw new Exception("Parameter file invalid !");
            }

            return doc.DocumentElement;
        }

        public static XmlElement LoadParamFile(this JTPClass obj)
        {
            // Loads from XmlPathName, so it depends on XMLLoc ending in a path separator.
            return LoadParamFile(obj.XmlPathName);
        }
    }
}
