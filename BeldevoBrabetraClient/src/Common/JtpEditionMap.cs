/*
 * Upgrades a job's stored task parameter XML from an older edition's layout to the current JTP
 * template, and translates task type codes between editions. parseArcFileEdition turns archive
 * type and version strings into an ArcFileEdition; MapJtpType uses that edition to remap codes,
 * and getEidtionType sorts editions into COM or OEM. ConvertJtpParam loads the job's node file as
 * the old document and the template as the new one, picks a per-type converter that copies old
 * values into the template along XPath matches, then saves the template-shaped result over the
 * node file. The converters share three helpers: attribute copy by name, recursive matching of
 * child nodes by name, and wholesale node replacement. ConvertGangingJtpParam rewrites paths in a
 * layout file and refreshes the caller's skeleton timestamp, and GetJTP serves templates from a
 * static cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Beldevo.Brabetra.Util;
using System.Globalization;
using System.IO;
using System.Net;

namespace Beldevo.Brabetra.Client.Common
{
    public class JtpEditionMap
    {
        /// <summary>
        /// Template cache filled by GetJTP on its first call and kept for the life of the process;
        /// nothing here clears or reloads it, so templates added later are not seen.
        /// </summary>
        private static Beldevo.Brabetra.DBSvc.JTPClass[] jtps;

        /// <summary>
        /// Only Arc_41COM changes the code, through MapJtpType_41com; every other edition returns
        /// jtpType as given. Example: with Arc_46EN, TASK_PRINTER comes back as its own TaskConst
        /// value, while with Arc_41COM it becomes OT_PRINTER.
        /// </summary>
        public static int MapJtpType(int jtpType, ArcFileEdition edit)
        {
            if (ArcFileEdition.Arc_41COM == edit)
            {
                return MapJtpType_41com(jtpType);
            }
            //更多版本根据JtpType适配，映射

            return jtpType;
        }

        /// <summary>
        /// The "41COM" test is ordinal and case-sensitive, so "41com" falls through to the version
        /// switch. A null versionNumber also reaches the default branch and yields Arc_46EN.
        /// Arc_41EN, Arc_46COM and Arc_46HIFI are never returned here.
        /// </summary>
        public static ArcFileEdition parseArcFileEdition(String arcType, String versionNumber)
        {
            if ("41COM".Equals(arcType))
            {
                // The arcType "41COM" maps to Arc_41COM. Any other arcType is
                // resolved by version number, and an unknown version falls back to Arc_46EN.
                return ArcFileEdition.Arc_41COM;
            }
            else
            {
                switch (versionNumber)
                {
                    case "4.5":
                        return ArcFileEdition.Arc_45COM;
                    case "4.6":
                        return ArcFileEdition.Arc_46EN;
                    case "4.61":
                        return ArcFileEdition.Arc_46_1EN;
                    default:
                        return ArcFileEdition.Arc_46EN;
                }
            }
        }


        /// <summary>
        /// Four editions count as COM: Arc_41COM, Arc_45COM, Arc_46COM and Arc_46HIFI. Any other
        /// value, including Arc_46EN, Arc_46_1EN and Arc_41EN, falls out of the switch and is
        /// treated as OEM.
        /// </summary>
        public static EidtionType getEidtionType(ArcFileEdition edition)
        {
            switch (edition)
            {
                case ArcFileEdition.Arc_41COM:
                    return EidtionType.COM;
                case ArcFileEdition.Arc_45COM:
                    return EidtionType.COM;
                case ArcFileEdition.Arc_46COM:
                    return EidtionType.COM;
                case ArcFileEdition.Arc_46HIFI:
                    return EidtionType.COM;
            }
            return EidtionType.OEM;
        }

        /// <summary>
        /// JTP到41COM的转换
        /// </summary>
        /// <param name="jtpType"></param>
        /// <returns></returns>
        public static int MapJtpType_41com(int jtpType)
        {
            // Each case turns a TaskConst code into the OemConst code that ConvertJtpParam
            // switches on. Pairings go by the code, not the names: TASK_IMPORTBLACKNESS becomes
            // OT_BLACKNESS, which ConvertJtpParam handles with ConvertTrapParam, and
            // TASK_IMPORTTIFFFILE becomes OT_TIFFMERGE, handled by ConvertScreenParam. OT_AIO,
            // OT_EPSTIFXPORT, OT_TIFFPOLL and OT_PDFTOOLS are not produced by this map.
            switch (jtpType)
            {
                case (int)TaskConst.TASK_ERROR:
                    return (int)OemConst.OT_ERROR;
                case (int)TaskConst.TASK_CHECK:
                    return (int)OemConst.OT_CHECK;
                case (int)TaskConst.TASK_INHERITTEST:
                    return (int)OemConst.OT_INHERITTEST;
                case (int)TaskConst.TASK_RECEPTION:
                    return (int)OemConst.OT_RECEPTION;

                case (int)TaskConst.TASK_IMPORTPREFLIGHT:
                    return (int)OemConst.OT_PREFLIGHT;
                case (int)TaskConst.TASK_IMPORTBLACKNESS:
                    return (int)OemConst.OT_BLACKNESS;
                case (int)TaskConst.TASK_IMPORTOTHERIMAGE:
                    return (int)OemConst.OT_IMPORTIMG;
                case (int)TaskConst.TASK_IMPORTPDFFILE:
                    return (int)OemConst.OT_NORMALIZER;
                case (int)TaskConst.TASK_IMPORTPDFSPLITFILE:
                    return (int)OemConst.OT_PDFMERGE;
                case (int)TaskConst.TASK_IMPORTPOSTFILE:
                    return (int)OemConst.OT_POSTSCRIPT;
                case (int)TaskConst.TASK_IMPORTTIFFFILE:
                    return (int)OemConst.OT_TIFFMERGE;
                case (int)TaskConst.TASK_IMPORTTIFFSPLITFILE:
                    return (int)OemConst.OT_TIFF8BIT;

                case (int)TaskConst.TASK_PRINTER:
                    return (int)OemConst.OT_PRINTER;
                case (int)TaskConst.TASK_SINGULAR:
                    return (int)OemConst.OT_SINGSEP;
                case (int)TaskConst.TASK_PROOFER:
                    return (int)OemConst.OT_PROOF;

                case (int)TaskConst.TASK_EXPORTPDFFILE:
                    return (int)OemConst.OT_PDFXPORT;
                case (int)TaskConst.TASK_EXPORTPDFSPLITFILE:
                    return (int)OemConst.OT_PDF2EPS;

                case (int)TaskConst.TASK_PROOFREADING_ED:
                    return (int)OemConst.OT_DOUBLEBURN;
            }

            // Any code without a case is returned unchanged, so a value that already equals an
            // OemConst code passes straight through.
            return jtpType;
        }

        #region jtp参数转换

        /// <summary>
        /// 参数某个属性
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="newDoc"></param>
        /// <param name="xpath"></param>
        private static void ConvertNodeAttribute(XmlDocument oldDoc, XmlDocument newDoc, String xpath)
        {
            // Empty exclusion list: only Class and ID keep their template values.
            ConvertNodeAttribute(oldDoc, newDoc, xpath, new String[] { });
        }

        /// <summary>
        /// 参数某个属性，不拷贝的属性列表
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="newDoc"></param>
        /// <param name="xpath"></param>
        /// <param name="exceptAttr"></param>
        private static void ConvertNodeAttribute(XmlDocument oldDoc, XmlDocument newDoc, String xpath, String[] exceptAttr)
        {
            // The cast throws InvalidCastException if the XPath matches a non-element node; a
            // missing match stays null and is caught below.
            XmlElement oldEle = (XmlElement)oldDoc.SelectSingleNode(xpath);
            XmlElement newEle = (XmlElement)newDoc.SelectSingleNode(xpath);
            // If the node is missing from either document, the template node keeps its defaults
            // and no error is raised.
            if (oldEle == null || newEle == null)
            {
                return;
            }
            ConvertNodeAttribute(oldEle, newEle, exceptAttr);
        }

        /// <summary>
        /// 参数某个属性，不拷贝的属性列表
        /// </summary>
        /// <param name="oldEle"></param>
        /// <param name="ele"></param>
        private static void ConvertNodeAttribute(XmlElement oldEle, XmlElement ele)
        {
            ConvertNodeAttribute(oldEle, ele, new String[] { });
        }

        /// <summary>
        /// 参数某个属性，不拷贝的属性列表
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="newDoc"></param>
        /// <param name="xpath"></param>
        /// <param name="exceptAttr"></param>
        private static void ConvertNodeAttribute(XmlElement oldEle, XmlElement newEle, String[] exceptAttr)
        {
            // Null elements are a quiet no-op, so callers may pass SelectSingleNode results
            // unchecked.
            if (oldEle == null || newEle == null)
            {
                return;
            }
            // Only same-named elements are merged. This guards the recursive walk in
            // ConvertNodeParamAll against pairing unlike nodes.
            if (oldEle.Name != newEle.Name)
            {
                return;
            }
            // The loop runs over the template's attributes, not the old ones. Only attributes the
            // new edition defines are filled in, and attributes found only in the old node are
            // dropped.
            foreach (XmlAttribute attr in newEle.Attributes)
            {
                string attrName = attr.Name;
                // Class and ID always keep the template's values, and so does any name in
                // exceptAttr; callers use this for attributes they rewrite themselves, such as
                // file paths.
                if ("Class".Equals(attrName) || "ID".Equals(attrName) || ArrayUtils.ContainsString(exceptAttr, attrName))
                {
                    continue;
                }
                // GetAttribute returns an empty string for an absent attribute, so absent and
                // empty old values both leave the template default in place. Example: template
                // Resolution="2400" and old Resolution missing leaves 2400; old Resolution="1200"
                // replaces it.
                string oldAttr = oldEle.GetAttribute(attrName);
                if (oldAttr != null && !oldAttr.Equals(string.Empty))
                {
                    // This only overwrites attributes that already exist on the template element,
                    // so the collection being iterated gains no entries.
                    newEle.SetAttribute(attrName, oldAttr);
                }
            }
        }

        /// <summary>
        /// 将旧的节点附加到新的节点下，除了自己的属性(以新参数节点为主)
        /// 
        /// </summary>
        /// <param name="oldEle"></param>
        /// <param name="newEle"></param>
        private static void CopyFromOldNode(XmlElement oldEle, XmlElement newEle)
        {
            // This is the opposite policy to ConvertNodeAttribute: the old node wins completely.
            // If either node is missing, the template node is left exactly as loaded.
            if (oldEle == null || newEle == null)
            {
                return;
            }
            // RemoveAll clears both the template's attributes and its children, so no
            // template-only attribute survives unless it was first added to the old node (see
            // addNewAttForOldNode).
            newEle.RemoveAll();
            foreach (XmlAttribute attr in oldEle.Attributes)
            {

                // Every old attribute is copied, Class and ID included, with no filtering.
                newEle.SetAttribute(attr.Name, attr.Value);
            }

            foreach (XmlNode node in oldEle.ChildNodes)
            {
                // Children come from another document, so they must be deep-imported into the new
                // owner document before AppendChild will accept them.
                XmlNode importNode = newEle.OwnerDocument.ImportNode(node, true);
                newEle.AppendChild(importNode);
            }
        }
        /// <summary>
        /// 转换节点参数
        /// </summary>
        private static void ConvertNodeParamAll(XmlDocument oldDoc, XmlDocument newDoc, String xpath)
        {
            // Empty exclusion list: every child of the template node is matched recursively.
            ConvertNodeParamAll(oldDoc, newDoc, xpath, new string[] { });
        }

        /// <summary>
        /// 转换节点参数，不转换某些节点
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="newDoc"></param>
        /// <param name="xpath"></param>
        /// <param name="exceptNodes"></param>
        private static void ConvertNodeParamAll(XmlDocument oldDoc, XmlDocument newDoc, String xpath, String[] exceptNodes)
        {
            // No null check here; the element overload returns quietly when either lookup misses.
            XmlElement oldEle = (XmlElement)oldDoc.SelectSingleNode(xpath);
            XmlElement newEle = (XmlElement)newDoc.SelectSingleNode(xpath);

            ConvertNodeParamAll(oldEle, newEle, exceptNodes);
        }

        /// <summary>
        /// 按新节点去匹配老节点参数信息，所有节点都需要按这种方式进行逐层匹配
        /// </summary>
        /// <param name="oldEle"></param>
        /// <param name="newEle"></param>
        private static void ConvertNodeParamAll(XmlElement oldEle, XmlElement newEle)
        {
            // Used where every descendant should be merged, with nothing skipped.
            ConvertNodeParamAll(oldEle, newEle, new string[] { });
        }

        /// <summary>
        /// 按新节点去匹配老节点参数信息.   不转换某些节点
        /// </summary>
        /// <param name="oldEle"></param>
        /// <param name="newEle"></param>
        private static void ConvertNodeParamAll(XmlElement oldEle, XmlElement newEle, string[] exceptNodes)
        {
            // Walks the template tree and pulls values from the old tree wherever a same-named
            // path exists, so the template's structure always wins. Example: template A/B/C and
            // old A/B with no C gives C template defaults, while B's attributes come from the old
            // B.
            if (oldEle == null || newEle == null)
            {
                return;
            }
            // Attribute copy uses an empty exception list: exceptNodes holds element names and
            // does not filter attributes.
            ConvertNodeAttribute(oldEle, newEle);
            XmlNodeList newChildNodeList = newEle.ChildNodes;
            if (newChildNodeList != null && newChildNodeList.Count > 0)
            {
                foreach (XmlNode node in newChildNodeList)
                {
                    string nodeName = node.Name;
                    // The exclusion is passed down the recursion, so a name such as WaitEvent is
                    // skipped at every depth, not only directly under the start node.
                    if (exceptNodes != null && ArrayUtils.ContainsString(exceptNodes, nodeName))
                    {
                        continue;
                    }
                    // Pairs each template child with the first old child of the same name, so
                    // repeated siblings with one name all draw from the first old sibling. A
                    // template child with no old counterpart keeps its defaults.
                    XmlNode oldModifyNode = oldEle.SelectSingleNode("./" + nodeName);
                    if (oldModifyNode != null)
                    {
                        ConvertNodeParamAll((XmlElement)oldModifyNode, (XmlElement)node, exceptNodes);
                    }
                }
            }
        }

        #region  39 jtp参数 转 41参数
        /// <summary>
        /// normalizer参
        /// 39的Normalizer设置最大化输入  40中未找到对应参数
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="newDoc"></param>
        private static void ConvertNormalizerParam(XmlDocument oldDoc, XmlDocument newDoc)
        {
            // Only the attributes of FZ_PDLToPSConversionParams are copied;
            // PSToPDFConversionParams, FontParams and the nested /JDF/JDF node are merged
            // recursively, including their children.
            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/FZ_PDLToPSConversionParams");
            XmlElement oldEle = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/PSToPDFConversionParams");
            XmlElement newEle = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool/PSToPDFConversionParams");
            ConvertNodeParamAll(oldEle, newEle);

            XmlElement oldFontEle = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/FontParams");
            XmlElement newFontEle = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool/FontParams");
            ConvertNodeParamAll(oldFontEle, newFontEle);

            XmlElement oldJDFEle = (XmlElement)oldDoc.SelectSingleNode("/JDF/JDF");
            XmlElement newJDFEle = (XmlElement)newDoc.SelectSingleNode("/JDF/JDF");
            ConvertNodeParamAll(oldJDFEle, newJDFEle);
        }

        /// <summary>
        /// 预警参数 ，不使用配置文件路径
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="doc"></param>
        private static void ConvertPreflightParam(XmlDocument oldDoc, XmlDocument doc)
        {

            // The two profile-path attributes are left out of the plain copy because the old paths
            // name a host; they are rebuilt below.
            XmlElement oldEle = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/PreflightRealmParams");
            XmlElement newEle = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool/PreflightRealmParams");
            ConvertNodeAttribute(oldEle, newEle, new String[] { "FZ_Preflight", "FZ_Actionlist" });

            //FZ_Preflight  FZ_Actionlist 
            string path = oldEle.GetAttribute("FZ_Preflight");
            // A UNC path keeps everything after its host name, and the local machine name is put
            // in place of that host. Example: \\hostA\share\pf\x.kfp becomes \\<local
            // host>\share\pf\x.kfp. IndexOf from position 2 skips the leading two backslashes and
            // finds the one that ends the host.
            if (path != null && path.StartsWith(@"\\"))
            {

                int pos = path.IndexOf(@"\", 2);
                string host = Dns.GetHostName();
                string toPath = @"\\" + host + path.Substring(pos);
                // The rewritten path is set only if that file exists locally; otherwise the
                // template value stays. Non-UNC old paths are not carried over at all.
                if (File.Exists(toPath))
                {
                    newEle.SetAttribute("FZ_Preflight", toPath);
                }
            }

            // Same host rewrite and existence check for the action list path.
            path = oldEle.GetAttribute("FZ_Actionlist");
            if (path != null && path.StartsWith(@"\\"))
            {

                int pos = path.IndexOf(@"\", 2);
                string host = Dns.GetHostName();
                string toPath = @"\\" + host + path.Substring(pos);
                if (File.Exists(toPath))
                {
                    newEle.SetAttribute("FZ_Actionlist", toPath);
                }
            }
        }

        /// <summary>
        /// 陷印转换参数  
        /// 40的配置文件已经不适用
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="doc"></param>
        private static void ConvertTrapParam(XmlDocument oldDoc, XmlDocument doc)
        {
            // Same shape as the preflight conversion: every trap attribute except FZ_Trap is
            // copied, then the FZ_Trap path is rebuilt.
            XmlElement oldEle = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/TrapRealmParams");
            XmlElement newEle = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool/TrapRealmParams");

            ConvertNodeAttribute(oldEle, newEle, new String[] { "FZ_Trap" });
            //FZ_Trap
            string path = oldEle.GetAttribute("FZ_Trap");
            // UNC path with its host swapped for the local host name, kept only if the file exists
            // there; otherwise the template's FZ_Trap stands.
            if (path != null && path.StartsWith(@"\\"))
            {

                int pos = path.IndexOf(@"\", 2);
                string host = Dns.GetHostName();
                string toPath = @"\\" + host + path.Substring(pos);
                if (File.Exists(toPath))
                {
                    newEle.SetAttribute("FZ_Trap", toPath);
                }
            }
        }

        /// <summary>
        /// 拼版转换参数
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="doc"></param>
        private static void ConvertImposerParam(XmlDocument oldDoc, XmlDocument doc, string jobPath)
        {
            // Merges the imposition parameters recursively but skips FZ_TemplateList and
            // FZ_Naming. The copy below replaces those two subtrees wholesale with the old
            // content.
            XmlElement oldEle = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/FZ_AutoImpositionParams");
            XmlElement newEle = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool/FZ_AutoImpositionParams");
            ConvertNodeParamAll(oldEle, newEle, new String[] { "FZ_TemplateList", "FZ_Naming" });

            XmlElement oldEleName = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/FZ_AutoImpositionParams/FZ_Naming");
            XmlElement newEleName = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool/FZ_AutoImpositionParams/FZ_Naming");
            // Old naming rules replace the template's entirely, attributes and children alike.
            CopyFromOldNode(oldEleName, newEleName);

            XmlElement oldEleTempate = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/FZ_AutoImpositionParams/FZ_TemplateList");
            XmlElement newEleTempate = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool/FZ_AutoImpositionParams/FZ_TemplateList");
            // Must run before the FileSpec loop so that FileSpec entries brought in with the old
            // template list are rewritten too.
            CopyFromOldNode(oldEleTempate, newEleTempate);

            //替换所有FileSpec 的文件路径
            foreach (XmlNode fileSpec in doc.SelectNodes("//FileSpec"))
            {
                // Every FileSpec in the whole new document keeps only its file name and is
                // re-rooted in this job's folder. Example: FileName D:\Jobs\0001\tpl.xml with
                // jobPath E:\Jobs\0002\ becomes E:\Jobs\0002\tpl.xml. A name without a backslash
                // gives pos -1 and is kept whole. Since the strings are joined directly, jobPath
                // is expected to end with a separator.
                XmlElement fileSpecEle = (XmlElement)fileSpec;
                String filePath = fileSpecEle.GetAttribute("FileName");
                int pos = filePath.LastIndexOf("\\");
                fileSpecEle.SetAttribute("FileName", jobPath + filePath.Substring(pos + 1));
            }

        }

        /// <summary>
        /// 更版转换参数
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="doc"></param>
        private static void ConvertReplateParam(XmlDocument oldDoc, XmlDocument doc)
        {
            // Only ReplateParams attributes are carried over; its children keep template values.
            ConvertNodeAttribute(oldDoc, doc, "/JDF/ResourcePool/ReplateParams");

        }

        /// <summary>
        /// 打样转换参数
        /// </summary>
        /// <param name="olDoc"></param>
        /// <param name="doc"></param>
        private static void ConvertPrinterParam(XmlDocument oldDoc, XmlDocument doc)
        {
            // Merges the whole resource pool but leaves ColorantControl and FZ_MarkParams to the
            // wholesale copies below, so their child lists come over intact rather than matched by
            // name.
            ConvertNodeParamAll(oldDoc, doc, "/JDF/ResourcePool",new string[]{"ColorantControl", "FZ_MarkParams"});

            XmlElement oldEle = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/ColorantControl");
            XmlElement newEle = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool/ColorantControl");
            CopyFromOldNode(oldEle, newEle);

            // Mark parameters are replaced wholesale from the old document.
            ConvertMark(oldDoc, doc);
        }

        /// <summary>
        /// 彩色打印转换参数
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="doc"></param>
        private static void ConvertColorPrintParam(XmlDocument oldDoc, XmlDocument doc)
        {

            // Colour print parameters are converted exactly like printer parameters.
            ConvertPrinterParam(oldDoc, doc);
        }

        /// <summary>
        /// 数字打样
        /// 41补丁增加  39有cmm的离线模式 42也增加了对应功能
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="doc"></param>
        private static void ConvertProofParam(XmlDocument oldDoc, XmlDocument doc, ArcFileEdition edition)
        {
            //41com  和本版本规则一致 不作转换
            if (ArcFileEdition.Arc_41COM == edition || ArcFileEdition.Arc_41EN == edition)
            {
                // For 41COM and 41EN the template is left untouched; ConvertJtpParam still saves
                // it, so the node file ends up holding the template defaults.
                return;
            }
            //更新 chopleftpoint 参数
            updateProofParam(oldDoc, edition);

            // Runs after updateProofParam has rescaled the gap values inside oldDoc, so the
            // recursive copy carries the converted numbers into the template. WaitEvent is skipped
            // at every depth.
            ConvertNodeParamAll(oldDoc, doc, "/JDF/ResourcePool", new string[] { "WaitEvent" });

            XmlElement oldEle = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/ColorantControl");
            XmlElement newEle = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool/ColorantControl");

            // Colorant settings are taken from the old job wholesale.
            CopyFromOldNode(oldEle, newEle);

            ConvertMark(oldDoc, doc);
        }

        /// <summary>
        /// 数字打样 42版特定单位转换 见bug 17781 【UX5.5.1.108.2-【新增打样任务-Proof2】后，Proof2打开失败】
        /// </summary>
        /// <param name="paramDoc"></param>
        /// <param name="edition"></param>
        private static void updateProofParam(XmlDocument paramDoc, ArcFileEdition edition)
        {
            // Only Arc_45COM values are rescaled. The change is made in place on the in-memory old
            // document, which ConvertJtpParam never saves.
            if (ArcFileEdition.Arc_45COM == edition)
            {
                XmlNode paramSettingNodeList = paramDoc.SelectSingleNode("/JDF/ResourcePool/Proof2_Params/Proof2_DeviceSetting");
                if (paramSettingNodeList == null)
                {
                    return;
                }
                string[] chopPoints = new string[] { "FZ_Gap_X", "FZ_Gap_Y" };
                foreach (string chopPoint in chopPoints)
                {
                    // Missing gap attributes are skipped, leaving them absent for the later copy.
                    XmlAttribute xmlPoint = paramSettingNodeList.Attributes[chopPoint];
                    if (xmlPoint == null)
                    {
                        continue;
                    }
                    float temp;
                    // Parsing uses the invariant culture so a decimal point is read the same on
                    // any locale. A value that fails to parse leaves temp at 0, and 0 is written
                    // back.
                    float.TryParse(xmlPoint.Value, NumberStyles.Any, CultureInfo.InvariantCulture,out temp);
                    // Multiplies by 72/25.4, turning millimetres into points at 72 points per
                    // inch. Example: 10 becomes about 28.35.
                    float newValue = temp * 72 / 25.4f;
                    xmlPoint.Value = newValue.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// 数字打样2.0
        /// 
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="doc"></param>
        private static void ConvertProof2Param(XmlDocument oldDoc, XmlDocument doc)
        {
            // Same merge as the proof conversion, but with no edition check, no gap rescaling and
            // no mark copy.
            ConvertNodeParamAll(oldDoc, doc, "/JDF/ResourcePool", new String[] { "WaitEvent" });

            XmlElement oldEle = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/ColorantControl");
            XmlElement newEle = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool/ColorantControl");

            CopyFromOldNode(oldEle, newEle);
        }

        /// <summary>
        /// 8bit Tiff
        /// 添加了FZ_ScreeningFile,FZ_AngleBox,
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="doc"></param>
        private static void Convert8BitTiffParam(XmlDocument oldDoc, XmlDocument doc)
        {
            // Recursive merge of the resource pool except WaitEvent, followed by wholesale copies
            // of the colorant and screening nodes.
            ConvertNodeParamAll(oldDoc, doc, "/JDF/ResourcePool", new String[] { "WaitEvent" });

            XmlElement oldEle = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/ColorantControl");
            XmlElement newEle = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool/ColorantControl");

            CopyFromOldNode(oldEle, newEle);


            XmlElement oldEle2 = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/ScreeningParams");
            XmlElement newEle2 = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool/ScreeningParams");

            // The screening node is replaced wholesale, so old screening child elements survive
            // instead of being matched by name.
            CopyFromOldNode(oldEle2, newEle2);
            // Marks are copied last and replace whatever the recursive merge put into
            // FZ_MarkParams.
            ConvertMark(oldDoc, doc);
        }

        /// <summary>
        /// 加网参数转换
        /// 对于41部分版本，如中网要进行如下的转换：颜色模式，曲线路径的检测，旧的路径无用，新的曲线用conf中的。
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="doc"></param>
        private static void ConvertScreenParam(XmlDocument oldDoc, XmlDocument newDoc, ArcFileEdition edition, int jtpID)
        {

            XmlElement oldEle = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool");
            XmlElement newEle = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool");
            //基础资料
            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/FontPolicy");

            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/ColorSpaceConversionParams");

            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/Media");

            // Rendering parameters are merged recursively; the three nodes above get attribute
            // copies only.
            XmlElement renderOld = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/RenderingParams");
            XmlElement renderEle = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool/RenderingParams");
            ConvertNodeParamAll(renderOld, renderEle);

            //着色其
            XmlElement oldEle2 = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/ColorantControl");
            XmlElement newEle2 = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool/ColorantControl");
            // After the colorant copy, the colour mode for curve lookup is read from the old
            // ProcessColorModel: DeviceCMYK selects CMYK, and any other value, including a missing
            // one, selects Gray.
            CopyFromOldNode(oldEle2, newEle2);


            //曲线
            String colorMode = "DeviceCMYK".Equals(oldEle2.GetAttribute("ProcessColorModel")) ? "CMYK" : "Gray";

            // Each curve set is looked up in its own folder: transfer curves by this task's jtpID,
            // tune curves by Node_iNul, and intended and dot-gain curves by Node_iULC, all in the
            // colour mode found above.
            XmlElement transferCurceOldEle = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/TransferCurvePool/TransferCurveSet");
            XmlElement transferCurceEle = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool/TransferCurvePool/TransferCurveSet");
            ConvertCurve(transferCurceOldEle, transferCurceEle, jtpID, colorMode);

            XmlElement tuneCurceOldEle = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/TransferCurvePool/TuneCurveSet");
            XmlElement tuneCurceEle = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool/TransferCurvePool/TuneCurveSet");
            ConvertCurve(tuneCurceOldEle, tuneCurceEle, (int)NodeConst.Node_iNul, colorMode);

            XmlElement intendedCurceOldEle = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/TransferCurvePool/IntendedCurveSet");
            XmlElement intendedCurceEle = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool/TransferCurvePool/IntendedCurveSet");
            ConvertCurve(intendedCurceOldEle, intendedCurceEle, (int)NodeConst.Node_iULC, colorMode);

            XmlElement dotGainCurceOldEle = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/TransferCurvePool/DotGainCurveSet");
            XmlElement dotGainCurceEle = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool/TransferCurvePool/DotGainCurveSet");
            ConvertCurve(dotGainCurceOldEle, dotGainCurceEle, (int)NodeConst.Node_iULC, colorMode);

            //IccParams仅存在于1.6.3   注意其他为COM兼容 而 41EN差异较大 单独处理
            if (ArcFileEdition.Arc_45COM == edition)
            {
                // For other editions the template's IccParams stay at their defaults.
                ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/IccParams");
            }
            //分色，色彩转换
            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/SeparationControlParams");

            //pitch 信息直接拷贝？ 样式如圆网路径等
            XmlElement oldEle3 = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/ScreeningParams");
            XmlElement newEle3 = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool/ScreeningParams");
            // Gives the old screening node any attribute that exists only in the template, with
            // the template's value. The wholesale copy that follows then keeps new-edition
            // attributes at their defaults while old values win. Example: template has FZ_Angle
            // and old lacks it, so FZ_Angle survives the RemoveAll. Swapping these two calls would
            // drop such attributes.
            addNewAttForOldNode(oldEle3, newEle3);
            //参数基本相同
            CopyFromOldNode(oldEle3, newEle3);

            //FZ_ImageSetterParams
            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/ImageSetterParams");
      
            //InkZoneCalculationParams 参数无差异
            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/InkZoneCalculationParams");
     
            //专色灰度

            ConvertMark(oldDoc, newDoc);

            // Spot colour rules are copied as attributes only, after the marks.
            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/SpotColorRule");


        }

        /// <summary>
        /// Adds each template attribute the old node lacks and never overwrites an existing old
        /// value. It writes into the old document, creating the attribute through that node's owner
        /// document. Both nodes must exist.
        /// </summary>
        private static void addNewAttForOldNode(XmlNode oldNode, XmlNode newNode)
        {
            foreach (XmlAttribute attribute in newNode.Attributes)
            {
                if (oldNode.Attributes[attribute.Name] == null)
                {
                    XmlAttribute a = oldNode.OwnerDocument.CreateAttribute(attribute.Name);
                    a.Value = attribute.Value;
                    oldNode.Attributes.Append(a);
                }
            }
        }

        /// <summary>
        /// 水印参数转换
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="doc"></param>
        private static void ConvertMark(XmlDocument oldDoc, XmlDocument newDoc)
        {
            // Mark settings are replaced wholesale from the old job; if either document lacks
            // FZ_MarkParams, the template's marks stay.
            XmlElement oldMark = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/FZ_MarkParams");
            XmlElement markEle = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool/FZ_MarkParams");
            CopyFromOldNode(oldMark, markEle);
        }

        /// <summary>
        /// 转换曲线路径
        /// </summary>
        /// <param name="oldCurveEle"></param>
        /// <param name="curveEle"></param>
        /// <param name="jtpID"></param>
        /// <param name="colorMode"></param>
        private static void ConvertCurve(XmlElement oldCurveEle, XmlElement curveEle, int jtpID, String colorMode)
        {
            // Keeps the old curve name only if a file <curvePath><name>.crv exists in the folder
            // for this node id and colour mode; the new element then gets both Name and Path.
            // Example: name Std checks curvePath + "Std.crv". If the file is missing, the
            // template's curve reference is left as it was. The joined string means GetCurvePath's
            // result is expected to end with a separator.
            String name = oldCurveEle.GetAttribute("Name");
            String curvePath = CurveConst.GetCurvePath(jtpID, colorMode);
            //曲线在对应文件夹中存在， 则更换，反之直接拷贝
            if (File.Exists(curvePath + name + ".crv"))
            {
                curveEle.SetAttribute("Name", name);
                curveEle.SetAttribute("Path", curvePath);
            }
        }

        /// <summary>
        /// pdf输出转换参数
        /// FZ_OutputRename  改名  FZ_OutputName    ：ROP3  FZ_OutputNewName
        /// FZ_OutputChangePrefix 加前缀    FZ_OutputPrefix    ：ROP3 FZ_OutputNewName
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="newDoc"></param>
        private static void ConvertPdfExportParam(XmlDocument oldDoc, XmlDocument newDoc)
        {
            // The rename and prefix mapping runs first, then the plain attribute copy. Any of
            // FZ_OutputNewName, FZ_OverrideName or FZ_RetainOrigFileName that the old node also
            // carries with a non-empty value therefore ends up with the old value.
            updatePdfExportorEPS("/JDF/ResourcePool/ExportRealmParams", oldDoc, newDoc);
            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/ExportRealmParams");
        }

        /// <summary>
        /// pdf合并参数
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="newDoc"></param>
        private static void ConvertPdfMergeParam(XmlDocument oldDoc, XmlDocument newDoc)
        {
            // Used for the PostScript task type; only SeparationControlParams attributes are
            // carried over.
            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/SeparationControlParams");
        }

        /// <summary>
        /// pdf转EPS参数转换
        /// FZ_OutputRename FZ_OutputName：ROP3  FZ_OutputNewName
        /// FZ_OutputChangePrefix  FZ_OutputPrefix    ：ROP3 FZ_OutputNewName
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="newDoc"></param>
        private static void ConvertPdf2EpsParam(XmlDocument oldDoc, XmlDocument newDoc)
        {
            // Same two steps as the PDF export conversion, applied to the EPS realm node.
            updatePdfExportorEPS("/JDF/ResourcePool/EPSRealmParams", oldDoc, newDoc);
            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/EPSRealmParams");
        }

        /// <summary>
        /// 为了与新版兼容 对pdf导出的FZ_OutputRename FZ_OutputName等进行转换
        /// </summary>
        /// <param name="xmlPath"></param>
        /// <param name="oldDoc"></param>
        /// <param name="newDoc"></param>
        private static void updatePdfExportorEPS(String xmlPath, XmlDocument oldDoc, XmlDocument newDoc)
        {
            // Both documents are expected to contain the node at xmlPath. Attributes on the new
            // node are only updated, never created, so a template lacking one of them simply skips
            // it.
            XmlNode oldExportSetting = oldDoc.SelectSingleNode(xmlPath);
            XmlNode newExportSetting = newDoc.SelectSingleNode(xmlPath);

            //FZ_OutputRename   true 则将FZ_OutputName （不为空）的值赋给 fZ_OutputNewName  
            //且将ROP3置为FZ_OverrideName: true ,FZ_RetainOrigFileName :false
            XmlAttribute oldFZ_OutputRename = oldExportSetting.Attributes["FZ_OutputRename"];
            // The flag comparison trims whitespace but is case-sensitive, so "True" does not
            // count.
            if (oldFZ_OutputRename != null && oldFZ_OutputRename.Value.Trim() == "true")
            {
                XmlAttribute oldFZ_OutputName = oldExportSetting.Attributes["FZ_OutputName"];
                // A blank old name leaves FZ_OutputNewName at the template value, but the override
                // flags below are still set.
                if (oldFZ_OutputName != null && oldFZ_OutputName.Value.Trim() != string.Empty)
                {
                    XmlAttribute newFZ_OutputNewName = newExportSetting.Attributes["FZ_OutputNewName"];
                    if (newFZ_OutputNewName != null)
                    {
                        newFZ_OutputNewName.Value = oldFZ_OutputName.Value;
                    }
                }
                // Rename means override the name and do not keep the original:
                // FZ_OverrideName="true" and FZ_RetainOrigFileName="false".
                XmlAttribute newFZ_OverrideName = newExportSetting.Attributes["FZ_OverrideName"];
                if (newFZ_OverrideName != null)
                {
                    newFZ_OverrideName.Value = "true";
                }
                XmlAttribute newFZ_RetainOrigFileName = newExportSetting.Attributes["FZ_RetainOrigFileName"];
                if (newFZ_RetainOrigFileName != null)
                {
                    newFZ_RetainOrigFileName.Value = "false";
                }
            }

            //FZ_OutputChangePrefix: true，
            //则将FZ_OutputPrefix（不为空）的值赋给 fZ_OutputNewName   
            //且将ROP3置为FZ_OverrideName: false,FZ_RetainOrigFileName :false
            XmlAttribute oldOutputChangePrefix = oldExportSetting.Attributes["FZ_OutputChangePrefix"];
            // Checked after the rename block, so if both old flags are "true" the prefix wins:
            // FZ_OutputNewName takes the prefix when the prefix is non-blank, and FZ_OverrideName
            // ends up "false".
            if (oldOutputChangePrefix != null && oldOutputChangePrefix.Value.Trim() == "true")
            {

                XmlAttribute oldFZ_OutputPrefix = oldExportSetting.Attributes["FZ_OutputPrefix"];
                if (oldFZ_OutputPrefix != null && oldFZ_OutputPrefix.Value.Trim() != string.Empty)
                {
                    XmlAttribute newFZ_OutputNewName = newExportSetting.Attributes["FZ_OutputNewName"];
                    if (newFZ_OutputNewName != null)
                    {
                        newFZ_OutputNewName.Value = oldFZ_OutputPrefix.Value;
                    }
                }

                // Prefix mode is recorded as no override and no original name: both flags are set
                // to "false".
                XmlAttribute newFZ_OverrideName = newExportSetting.Attributes["FZ_OverrideName"];
                if (newFZ_OverrideName != null)
                {
                    newFZ_OverrideName.Value = "false";
                }
                XmlAttribute newFZ_RetainOrigFileName = newExportSetting.Attributes["FZ_RetainOrigFileName"];
                if (newFZ_RetainOrigFileName != null)
                {
                    newFZ_RetainOrigFileName.Value = "false";
                }
            }
        }

        /// <summary>
        /// 拼版输出为tiff
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="doc"></param>
        private static void ConvertTiffExportParam(XmlDocument oldDoc, XmlDocument doc)
        {
            // Recursive merge of the whole resource pool, with WaitEvent skipped at every depth.
            XmlElement oldEle = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool");
            XmlElement newEle = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool");
            ConvertNodeParamAll(oldEle, newEle, new String[] { "WaitEvent" });
        }

        /// <summary>
        /// 设备输出转配置参数
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="doc"></param>
        private static void ConvertDeviceOutputParam(XmlDocument oldDoc, XmlDocument doc)
        {
            // Same whole-pool merge, skipping WaitEvent.
            XmlElement oldEle = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool");
            XmlElement newEle = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool");
            ConvertNodeParamAll(oldEle, newEle, new String[] { "WaitEvent" });
        }

        /// <summary>
        /// 软proof参数转换
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="doc"></param>
        private static void ConvertPDFToolsParam(XmlDocument oldDoc, XmlDocument doc)
        {
            // Same whole-pool merge, skipping WaitEvent.
            XmlElement oldEle = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool");
            XmlElement newEle = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool");
            ConvertNodeParamAll(oldEle, newEle, new String[] { "WaitEvent" });
        }

        /// <summary>
        /// 双色拼版转换参数
        /// </summary>
        /// <param name="oldDoc"></param>
        /// <param name="doc"></param>
        private static void ConvertDoubleBurnParam(XmlDocument oldDoc, XmlDocument doc)
        {
            // Same whole-pool merge, skipping WaitEvent.
            XmlElement oldEle = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool");
            XmlElement newEle = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool");
            ConvertNodeParamAll(oldEle, newEle, new String[] { "WaitEvent" });
        }

        #endregion

        /// <summary>
        /// 进行39老版Job的转换，将JTP内的路径搞成本job的，对已经存在的参数进行转换，以对应最新参数
        /// </summary>
        /// <param name="jobID"></param>
        /// <param name="nodeID"></param>
        /// <param name="jtp"></param>
        /// <param name="editon"></param>
        public static void ConvertJtpParam(int jobID, int nodeID, Beldevo.Brabetra.DBSvc.JTPClass jtp, ArcFileEdition editon)
        {
            // The node file name is joined straight onto the job path, so JobPath must end with a
            // separator. Example: job path E:\Jobs\12\ and nodeID 3 give E:\Jobs\12\Node3.xml,
            // which is read here and overwritten once conversion ends.
            String jobPath = ElecrocSvc.JobPath(jobID);
            //jtp路径
            String jtpPath = jobPath + "Node" + nodeID + ".xml";

            XmlDocument oldDoc = new XmlDocument();
            // With no resolver, the old file's DTD and other external references are not fetched
            // while it loads.
            oldDoc.XmlResolver = null;
            oldDoc.Load(jtpPath);
            XmlDocument doc = new XmlDocument();

            //40的JTP模板
            doc.Load(jtp.XmlPathName);

            #region 将39的参数转成41的参数
            //属性匹配并赋值
            switch (jtp.JtpType)
            {
                #region 
                // The dispatch uses the template's JtpType, not a MapJtpType result. A type with
                // no case still reaches the save, so the node file is replaced by the unmodified
                // template.
                case (int)OemConst.OT_NORMALIZER:
                    ConvertNormalizerParam(oldDoc, doc);
                    // For 41COM and 45COM, FZ_BleedingSize is reordered after the copy. Its four
                    // space-separated values come out in the order third, second, fourth, first.
                    // Example: "a b c d" becomes "c b d a". The value must hold at least four
                    // tokens separated by single spaces, and it may be either the copied old value
                    // or the template default.
                    if (ArcFileEdition.Arc_41COM == editon || ArcFileEdition.Arc_45COM == editon)
                    {
                        //截取得bleedingbox属性,重新进行排列输出
                        XmlAttribute pdlToPSConversionParams = doc.SelectSingleNode("/JDF/ResourcePool/PSToPDFConversionParams").Attributes["FZ_BleedingSize"];
                        string[] oldCropbox = pdlToPSConversionParams.Value.Split(' ');
                        StringBuilder newCropBox = new StringBuilder();
                        newCropBox.Append(oldCropbox[2]).Append(" ");
                        newCropBox.Append(oldCropbox[1]).Append(" ");
                        newCropBox.Append(oldCropbox[3]).Append(" ");
                        newCropBox.Append(oldCropbox[0]);
                        pdlToPSConversionParams.Value = newCropBox.ToString();
                    }
                    break;
                case (int)OemConst.OT_PREFLIGHT:
                    ConvertPreflightParam(oldDoc, doc);
                    break;
                case (int)OemConst.OT_BLACKNESS:
                    ConvertTrapParam(oldDoc, doc);
                    break;
                case (int)OemConst.OT_IMPORTIMG:
                    ConvertImposerParam(oldDoc, doc, jobPath);
                    break;
                case (int)OemConst.OT_PDFMERGE:
                    ConvertReplateParam(oldDoc, doc);
                    break;
                case (int)OemConst.OT_PRINTER:
                    ConvertPrinterParam(oldDoc, doc);
                    break;
                case (int)OemConst.OT_SINGSEP:
                    ConvertColorPrintParam(oldDoc, doc);
                    break;
                case (int)OemConst.OT_PROOF:
                    ConvertProofParam(oldDoc, doc, editon);
                    break;
                case (int)OemConst.OT_AIO:
                    ConvertProof2Param(oldDoc, doc);
                    break;
                case (int)OemConst.OT_TIFF8BIT:
                    Convert8BitTiffParam(oldDoc, doc);
                    break;
                case (int)OemConst.OT_TIFFMERGE:
                    ConvertScreenParam(oldDoc, doc, editon, jtp.JtpID);
                    break;
                case (int)OemConst.OT_PDFXPORT:
                    ConvertPdfExportParam(oldDoc, doc);
                    break;
                case (int)OemConst.OT_POSTSCRIPT:
                    ConvertPdfMergeParam(oldDoc, doc);
                    break;
                case (int)OemConst.OT_PDF2EPS:
                    ConvertPdf2EpsParam(oldDoc, doc);
                    break;
                case (int)OemConst.OT_EPSTIFXPORT:
                    ConvertTiffExportParam(oldDoc, doc);
                    break;
                case (int)OemConst.OT_TIFFPOLL:
                    ConvertDeviceOutputParam(oldDoc, doc);
                    break;
                case (int)OemConst.OT_PDFTOOLS:
                    ConvertPDFToolsParam(oldDoc, doc);
                    break;
                case (int)OemConst.OT_DOUBLEBURN:
                    ConvertDoubleBurnParam(oldDoc, doc);
                    break;
                #endregion
            }
            //保存转换后的
            doc.Save(jtpPath);
            #endregion
        }

        /// <summary>
        /// 将复制过来的版块布局，模板文件的相应路径做转换(指向39版的路径)，
        /// 
        /// </summary>
        /// <param name="jobID"></param>
        /// <param name="nodeID"></param>
        public static void ConvertGangingJtpParam(XmlDocument skeletonXml, int jobID, int nodeID)
        {
            // The layout file is Layout_<nodeID>.xml in the job folder. If it is missing, the
            // method returns without touching the file or the skeleton.
            String jobPath = ElecrocSvc.JobPath(jobID);
            //jtp路径
            String jtpPath = jobPath + "Layout_" + nodeID + ".xml";
            if (!File.Exists(jtpPath))
            {
                return;
            }

            XmlDocument doc = new XmlDocument();
            // External references are not resolved while the copied layout loads.
            doc.XmlResolver = null;
            doc.Load(jtpPath);

            // Points the DOCTYPE at the JDF.DTD in the server's sysdata folder. ReplaceChild needs
            // the loaded file to already have a DOCTYPE to replace.
            String dtdPath =  ElecrocSvc.Instance.ServerRoot+"\\sysdata\\JDF.DTD";
            XmlDocumentType type = doc.CreateDocumentType("JDF", null, dtdPath, null);  //创建一个DTD           
            doc.ReplaceChild(type, doc.DocumentType);

            // The job id is written as eight lowercase hex digits. Example: 255 becomes 000000ff.
            doc.SelectSingleNode("/JDF").Attributes["JobID"].Value = string.Format( "{0:x8}", jobID);

            // Each path keeps its segments from index 5 onward and is re-rooted in this job's
            // folder (see ResPathUpdate). The sysdata path keeps segments from index 4 onward and
            // is re-rooted at the server root.
            XmlNode fzImpositionParamsNode = doc.SelectSingleNode("/JDF/ResourcePool/FZ_ImpositionParams");
            foreach (string attr in new string[] { "FZ_MarkPath", "FZ_CustomMarkPath", "FZ_LayoutFile", "FZ_ImpositionFile" })
            {
                if (fzImpositionParamsNode.Attributes[attr] != null)
                {
                    fzImpositionParamsNode.Attributes[attr].Value = ResPathUpdate(fzImpositionParamsNode.Attributes[attr].Value, 5, jobPath);
                }
            }
            if (fzImpositionParamsNode.Attributes["FZ_SysdataPath"] != null)
            {
                fzImpositionParamsNode.Attributes["FZ_SysdataPath"].Value = ResPathUpdate(fzImpositionParamsNode.Attributes["FZ_SysdataPath"].Value, 4, ElecrocSvc.Instance.ServerRoot);
            }

            // Only FileSpec elements under RunList/Run/RunSeparation/LayoutElement are re-rooted,
            // each with the same five-segment cut as above.
            XmlNodeList fileSpecNodes = doc.SelectNodes( "/JDF/ResourcePool/RunList");
            foreach (XmlNode sheetNode in fileSpecNodes)
            {
                XmlNodeList layRunlist = sheetNode.SelectNodes("./Run/RunSeparation/LayoutElement/FileSpec");
                foreach (XmlNode fileSpecNode in layRunlist)
                {
                    if (fileSpecNode.Attributes["FileName"] != null)
                    {
                        fileSpecNode.Attributes["FileName"].Value = ResPathUpdate(fileSpecNode.Attributes["FileName"].Value, 5, jobPath);
                    }
                }
            }

            // After the layout is saved, its file write time becomes the LastUpdate of the
            // matching skeleton node. Only the caller's in-memory skeletonXml changes, so the
            // caller must save it.
            doc.Save(jtpPath);
            if (File.Exists(jtpPath)) 
            {
                XmlNodeList nodelist = skeletonXml.SelectNodes("/Skeleton/Node");
                //寻找对应节点
                foreach (XmlNode node in nodelist)
                {
                    if (node.Attributes["NodeID"] != null && node.Attributes["LastUpdate"] != null)
                    {
                        // NodeID is matched as exact text against nodeID.ToString(), so a stored
                        // "03" would not match node 3.
                        if (node.Attributes["NodeID"].Value == nodeID.ToString())
                        {
                            //节点修改时间戳
                            DateTime dateData = File.GetLastWriteTime(jtpPath);
                            // Local serialization mode writes the time with the local UTC offset.
                            String StrLastTime = XmlConvert.ToString(dateData, XmlDateTimeSerializationMode.Local);
                            node.Attributes["LastUpdate"].Value = StrLastTime;
                        }
                    }
                }
            }


        }

        /// <summary>
        /// 采用替换保留路径方式，修改路径为本地路径
        /// </summary>
        /// <param name="oldPath"></param>
        /// <param name="reservePosition"></param>
        /// <param name="repaceString"></param>
        /// <returns></returns>
        public static string ResPathUpdate(string oldRes, int reservePosition, string repaceString)
        {
            // Drops the first reservePosition segments of a backslash-separated path and appends
            // the rest to repaceString, which should therefore end with a backslash. Example:
            // D:\a\b\c\d\e\f.xml with reservePosition 5 keeps e\f.xml and returns repaceString +
            // "e\f.xml". If reservePosition is at least the segment count, repaceString comes back
            // unchanged.
            StringBuilder newRes = new StringBuilder(repaceString);
            string[] oldResList = oldRes.Split('\\');
            for (int i = reservePosition; i < oldResList.Length; i++)
            {
                newRes.Append(oldResList[i]);
                // A backslash goes between kept segments but not after the last, so a path ending
                // in a backslash keeps it, through an empty final segment.
                if (i < oldResList.Length - 1)
                {
                    newRes.Append("\\");
                }
            }
            return newRes.ToString();
        }

        #endregion

        /// <summary>
        /// 根据JTP类型，获取对应的JTP
        /// </summary>
        /// <param name="jtpType">JTP类型</param>
        /// <returns></returns>
        public static Beldevo.Brabetra.DBSvc.JTPClass GetJTP(int jtpType)
        {
            // The list is fetched on the first call and reused after that; each lookup is a linear
            // scan of the cached array.
            if (jtps == null)
            {
                jtps = new Beldevo.Brabetra.DBSvc.JTPList().List;
            }
            foreach (Beldevo.Brabetra.DBSvc.JTPClass jtp in jtps)
            {
                if (jtp.JtpType == jtpType)
                {
                    // The first template whose type matches is returned; duplicates further on are
                    // never reached, and null means no template has this type.
                    return jtp;
                }
            }
            return null;
        }

    }

}
