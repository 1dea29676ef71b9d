/*
 * Brings a node's Layout_{nodeID}.xml in the job folder into the form the current system expects,
 * then records the change in a skeleton document supplied at construction. update ignores its JTP
 * and edition arguments and hands the skeleton, job and node to a private converter. The converter
 * reloads the layout, points its DOCTYPE at the server's JDF DTD, stamps the job ID, rebases file
 * paths through ResPathUpdate and saves the file. After saving, the matching skeleton Node gets
 * the file's new write time; the skeleton is changed in memory only and is not saved here.
 */
using System;
using System.Linq;
using System.Text;
using Beldevo.Brabetra.DBSvc;
using Beldevo.Brabetra.Client.Common;
using Beldevo.Brabetra.Client.Contract;
using DC=Beldevo.Brabetra.DBSvc;


using IUpdateCommand=Beldevo.Brabetra.Client.Archive.NodeUpdate.IUpdateCommand;

using System.IO;
using System.Xml;
using vc = Beldevo.Brabetra.Client.Contract;



namespace Beldevo.Brabetra.Client.Archive.NodeUpdate
{
    /// <summary>
    /// 支持将非自流程系统的jdf信任作业集中的的jdf文件更新为满足自流程系统的jdf文件
    /// </summary>
    public class UnNormalProcessorUpdateCmm : IUpdateCommand
    {

        //因为非自流程系统信任作业集的jdf没有Node区域及输入输出资源区域，此处添加这些内容
        protected XmlDocument skeletonXml;

        public UnNormalProcessorUpdateCmm(XmlDocument skeletonXml)
        {
            this.skeletonXml = skeletonXml;
        }


        /// <summary>
        /// 执行更新操作
        /// </summary>
        /// <param name="nodeID"></param>
        /// <param name="jtp"></param>
        public void update(int jobID, int nodeID, JTPClass jtp, ArcFileEdition editon)
        {
            ConvertGangingJtpParam(skeletonXml, jobID, nodeID);
        }


        /// <summary>
        /// 将旧jtp转成新jtp
        /// </summary>
        private void ConvertGangingJtpParam(XmlDocument skeletonXml, int jobID, int nodeID)
        {
            // The job folder is joined directly to file names here and below, so the code relies
            // on JobPath ending with a separator.
            string folder = ElecrocSvc.JobPath(jobID);
            string layoutpath = folder + $"Layout_{nodeID}.xml";
            // When this node has no layout file there is nothing to convert, and neither the
            // layout nor the skeleton is touched.
            if (!File.Exists(layoutpath))
                return;
            XmlDocument doc = new XmlDocument();
            // With no resolver, Load does not try to fetch the external DTD named in the old
            // DOCTYPE, which may point at a location that no longer exists.
            doc.XmlResolver = null;
            doc.Load(layoutpath);

            string dtdPath = ElecrocSvc.Instance.ServerRoot + @"\sysdata\JDF.DTD";
            // The loaded file must already have a DOCTYPE, since ReplaceChild swaps that node for
            // one naming the server's sysdata JDF.DTD.
            XmlDocumentType dt = doc.CreateDocumentType("JDF", null, dtdPath, null);             
            doc.ReplaceChild(dt, doc.DocumentType);

            XmlNode root = doc.SelectSingleNode("/JDF");
            // JobID is written as eight lowercase hex digits; for example, job 255 becomes
            // 000000ff.
            root.Attributes["JobID"].Value = string.Format("{0:x8}", jobID);
            XmlNode impositionParams_Node = doc.SelectSingleNode("/JDF/ResourcePool/FZ_ImpositionParams");
            // Each of these attributes, if present, keeps its path segments from index 5 onward,
            // rebased onto the job folder; FZ_SysdataPath below keeps segments from index 4
            // onward, rebased onto the server root.
            string[] isGangingNormal_ResKeys = new string[] { "FZ_MarkPath", "FZ_CustomMarkPath", "FZ_LayoutFile", "FZ_ImpositionFile" };
            foreach (var item in isGangingNormal_ResKeys)
            {
                if (impositionParams_Node.Attributes[item] != null)
                    impositionParams_Node.Attributes[item].Value = ResPathUpdate(impositionParams_Node.Attributes[item].Value, 5, folder);
            }
            if (impositionParams_Node.Attributes["FZ_SysdataPath"] != null)
                impositionParams_Node.Attributes["FZ_SysdataPath"].Value = ResPathUpdate(impositionParams_Node.Attributes["FZ_SysdataPath"].Value, 4, ElecrocSvc.Instance.ServerRoot);
            XmlNodeList runList_Nodes = doc.SelectNodes("/JDF/ResourcePool/RunList");
            foreach (XmlNode runList_Node in runList_Nodes)
            {
                // Every FileSpec FileName under each RunList is rebased onto the job folder in the
                // same way.
                XmlNodeList media_Nodes = runList_Node.SelectNodes("./Run/RunSeparation/LayoutElement/FileSpec");
                foreach (XmlNode media_Node in media_Nodes)
                {
                    if (media_Node.Attributes["FileName"] != null)
                        media_Node.Attributes["FileName"].Value = ResPathUpdate(media_Node.Attributes["FileName"].Value, 5, folder);
                }
            }

            //保存jdf
            doc.Save(layoutpath);
            //更新Skeleton.xml里相应信息
            if (File.Exists(layoutpath))
            {
                XmlNodeList node_Nodes = skeletonXml.SelectNodes("/Skeleton/Node");
                foreach (XmlNode node_Node in node_Nodes)
                {
                    // Only nodes that carry both attributes and whose NodeID equals this node's
                    // are changed; if several match, all of them are updated.
                    if (node_Node.Attributes["NodeID"] != null && node_Node.Attributes["LastUpdate"] != null && node_Node.Attributes["NodeID"].Value == nodeID.ToString())
                    {
                        // Reading the time after Save makes LastUpdate match the file just
                        // written.
                        DateTime lastUpdatdTime = File.GetLastWriteTime(layoutpath);
                        string strupdatetime = XmlConvert.ToString(lastUpdatdTime, XmlDateTimeSerializationMode.Local);
                        node_Node.Attributes["LastUpdate"].Value = strupdatetime;
                    }
                }
            }
        }


        /// <summary>
        /// Splits oldRes on backslashes, drops the first reservePosition segments and appends the
        /// rest to repaceString, rejoined with backslashes and no trailing one. For example,
        /// C:\a\b\c\d\x\y.pdf with 5 and folder F gives F followed by x\y.pdf. With reservePosition
        /// or fewer segments, only repaceString is returned.
        /// </summary>
        private string ResPathUpdate(string oldRes, int reservePosition, string repaceString)
        {
            StringBuilder changedStringBuilder = new StringBuilder(repaceString);
            string[] resArrary = oldRes.Split('\\');
            for (int i = reservePosition; i < resArrary.Length; i++)
            {
                changedStringBuilder.Append(resArrary[i]);
                if (i < resArrary.Length - 1)
                    changedStringBuilder.Append(@"\");
            }
            return changedStringBuilder.ToString();
        }

    }

}
