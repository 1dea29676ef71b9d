/*
 * Groups the JTP entries read from JTPList by their JtpType. One method returns every group and
 * the other only the types held by two or more entries; both build the same grouping on their own
 * and differ only in the size filter applied at the end. A path helper maps a resource-type
 * keyword to a folder under the server root. An ID helper reserves a new Process ID in the
 * database. The path and ID helpers share no state with the grouping methods.
 */
using System.Collections.Generic;
using Beldevo.Brabetra.DBSvc;
using Beldevo.Brabetra.Client.Common;

namespace Beldevo.Brabetra.Client.Archive
{
    public class ArchiveAssistant
    {
        /// <summary>
        /// 返回相似JTP的Hashtable(已经除去唯一的JTP)
        /// </summary>
        /// <returns>相似JTP</returns>
        public static Dictionary<int, List<JTPClass>> GetSiblingJtpTable()
        {
            JTPClass[] jtps=new JTPList().List;
            // The lists built here are the ones returned, so within each type the entries keep
            // their JTPList order.
            Dictionary<int, List<JTPClass>> jtpTable=new Dictionary<int,List<JTPClass>>();


            foreach (JTPClass jtp in jtps)
            {
                int type=jtp.JtpType;
                if (jtpTable.ContainsKey(type))
                {
                    jtpTable[type].Add(jtp);
                }
                else
                {
                    List<JTPClass> jtpList=new List<JTPClass>();
                    jtpList.Add(jtp);
                    jtpTable.Add(type,jtpList);
                }
            }
            Dictionary<int, List<JTPClass>> SiblingJtpTable = new Dictionary<int, List<JTPClass>>();

            foreach (int key in jtpTable.Keys)
            {
                // A type with a single entry has no sibling, so it is left out.
                if (jtpTable[key].Count > 1)
                {
                    SiblingJtpTable.Add(key, jtpTable[key]);
                }
            }

            return SiblingJtpTable;
        }

        /// <summary>
        /// 返回所有JTP的Hashtable,不区分存档版本
        /// </summary>
        /// <returns>所有JTP集合</returns>
        public static Dictionary<int, List<JTPClass>> GetAllJtpTable()
        {
            JTPClass[] jtps = new JTPList().List;
            Dictionary<int, List<JTPClass>> jtpTable = new Dictionary<int, List<JTPClass>>();


            foreach (JTPClass jtp in jtps)
            {
                int type = jtp.JtpType;
                if (jtpTable.ContainsKey(type))
                {
                    jtpTable[type].Add(jtp);
                }
                else
                {
                    List<JTPClass> jtpList = new List<JTPClass>();
                    jtpList.Add(jtp);
                    jtpTable.Add(type, jtpList);
                }
            }
            Dictionary<int, List<JTPClass>> SiblingJtpTable = new Dictionary<int, List<JTPClass>>();

            foreach (int key in jtpTable.Keys)
            {
                // Each group is created holding one entry, so this test passes for every type and
                // all groups are copied.
                if (jtpTable[key].Count>0)
                {
                    SiblingJtpTable.Add(key, jtpTable[key]);
                }
            }
            return SiblingJtpTable;
        }

        /// <summary>
        /// 根据资源类型获取服务器上对应的资源路径
        /// </summary>
        /// <param name="refType">资源类型</param>
        /// <returns>存放指定资源的路径</returns>
        public static string GetRefResPath(string refType)
        {
            if (refType == "marks")
            {
                // Color Mark
                return ElecrocSvc.Instance.ServerRoot + "\\marks\\";
            }
            else if (refType == "preflight" || refType == "trap")
            {
                // ProfileStatus and ProfileGroup and TrapStatus
                return ElecrocSvc.Instance.ServerRoot + "\\Resources\\profile\\";
            }
            else if (refType == "colorcorrection")
            {
                // Proof's ColorCorrection
                return ElecrocSvc.Instance.ServerRoot + "\\Resources\\Proof2\\ColorCorrection\\";
            }
            else if (refType == "proof_tonecurve" || refType == "proof_spottable")
            {
                // Proof's Tonecurve and Spottable
                return ElecrocSvc.Instance.ServerRoot + "\\Resources\\Proof2\\";
            }
            else if (refType == "curve")
            {
                // XA2 ToneCurve and Colorstretch and CurveForSMH
                return ElecrocSvc.Instance.ServerRoot + "\\Resources\\Curve\\";
            }
            else if (refType == "spotrule")
            {
                // FlexoPro Spot
                return ElecrocSvc.Instance.ServerRoot + "\\Resources\\SpotcolorRules\\";
            }
            else if (refType == "icc")
            {
                // RenderprofileFile
                return ElecrocSvc.Instance.ServerRoot + "\\Resources\\profile\\icc\\";
            }
            else if (refType == "ganging")
            {
                // SeparationGang
                return ElecrocSvc.Instance.ServerRoot + "\\ganging\\";
            }
            else if (refType == "ftrapinkfile")
            {
                // InkTrap
                return ElecrocSvc.Instance.ServerRoot + "\\Resources\\profile\\";
            }
            else if (refType == "inksave")
            {
                // SeparationModify
                return ElecrocSvc.Instance.ServerRoot + "\\Resources\\profile\\";
            }
            else if (refType == "inksavename")
            {
                //InkControl---InkSavePath
                return ElecrocSvc.Instance.ServerRoot + "\\Resources\\";
            }
            else if (refType == "ticket")
            {
                // Preflight Output
                return ElecrocSvc.Instance.ServerRoot + "\\jt\\";
            }
            else if (refType == "digital_tonecurve")
            {
                return ElecrocSvc.Instance.ServerRoot + "\\Resources\\DigiCurve\\";
            }
            else if (refType == "digital_cmf")
            {
                return ElecrocSvc.Instance.ServerRoot + "\\Resources\\CMF\\";
            }
            else if (refType == "spottable")
            {
                return ElecrocSvc.Instance.ServerRoot + "\\Resources\\Spots\\";
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 获取一个可用的ProcessID
        /// </summary>
        /// <returns>可用的ProcessID</returns>
        public static int GetNewProcID()
        {
            // Inserting a placeholder row makes the identity column hand out a new value. The row
            // is deleted below, and SQL Server does not give a deleted identity value out again
            // unless the identity is reseeded.
            string strSql = "insert into dbo.Process (JobID, SubmitTime,EndTime,Priority,UpdatePrioTime, OpsCount,CancelTag,ErrorTag,FinishTag, Reserved, FromWhich)"
                +"values(-1,'2008-01-01 20:10:10','2008-01-01 20:10:10', 99,'1976-12-26 00:00:00.000',0,0,0,1,0, 1) ";
            AccessDB DB = AccessDB.CreateInstance();
            // SCOPE_IDENTITY returns the identity created in this batch's scope. Its type is
            // numeric, so casting it to int lets the unboxing cast below succeed.
            string strGetPROCID = "; select cast(SCOPE_IDENTITY() as int)";
            System.Data.DataSet ds = new System.Data.DataSet();
            // SET NOCOUNT ON keeps the insert's row-count message out of the reply, leaving one
            // result set with one row and one column: the new identity.
            DB.FillDataSet(ds, "ProcessID", "set nocount on; " + strSql + strGetPROCID);
            int newPROCID = (int)ds.Tables[0].Rows[0][0];
            // Deleting the placeholder leaves the returned ID held by no Process row.
            string sqlDelete = "delete Process where ProcessID=" + newPROCID;
            DB.Execute(sqlDelete);
            return newPROCID;
        }
    }
}
