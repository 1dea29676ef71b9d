/*
 * Upgrades a job node's stored parameter file to a newer parameter template while keeping the
 * user's old settings. `update` loads two documents: the node's current file from the job
 * directory (old) and the template named by the JTP (new). It runs each supplied version
 * conversion over the pair, then a per-type converter chosen by `JtpType`, and finally writes the
 * new document over the node's file. The converters combine two copy styles. Attribute merges keep
 * the template's shape and take only non-empty old values. `CopyFromOldNode` replaces a template
 * element wholesale with the old one. Other steps rebase file paths, convert gap units and map
 * renamed export options. The four protected fields are set by `update` and read by every later
 * step, so `update` is the only entry point.
 */
using System;
using System.Linq;
using System.Text;
using Beldevo.Brabetra.Client.Common;
using System.Xml;
using System.Xml.Serialization;
using Beldevo.Brabetra.Util;
using System.IO;
using System.Globalization;

namespace Beldevo.Brabetra.Client.Archive.NodeUpdate
{
    public class DefaultUpdateCmm : IUpdateCommand
    {
        /// <summary>
        /// The template loaded from `jtp.XmlPathName`. It receives the old values and is what gets
        /// saved over `paramFile`.
        /// </summary>
        protected XmlDocument newDoc;
        /// <summary>
        /// The node's current parameters, used as the copy source. `updateProofParam` and
        /// `addNewAttForOldNode` change it in memory only; it is never saved.
        /// </summary>
        protected XmlDocument oldDoc;
        /// <summary>
        /// The job directory from `JobPath`. It is joined to file names by plain string
        /// concatenation, with no separator added here.
        /// </summary>
        protected String jobPath;
        /// <summary>
        /// The node file path, used both as the load source and the save target; for example, node
        /// 7 gives `jobPath + "Node7.xml"`.
        /// </summary>
        protected String paramFile;

        /// <summary>
        /// Held as a non-generic `ArrayList`. The `foreach` in `update` casts each element to
        /// `IVersionConversation`, so an element of any other type throws `InvalidCastException`
        /// during the update.
        /// </summary>
        private System.Collections.ArrayList _VersionConversionts;
        /// <summary>
        /// Stores the caller's list reference. Items added to or removed from that list later take
        /// effect in the next `update`.
        /// </summary>
        public DefaultUpdateCmm(System.Collections.ArrayList versionConversionts)
        {
            _VersionConversionts = versionConversionts;
        }

        /// <summary>
        /// `editon` is only passed on to the proof and screening converters; the other node types
        /// ignore it.
        /// </summary>
        public void update(int jobID, int nodeID, Beldevo.Brabetra.DBSvc.JTPClass jtp, ArcFileEdition editon)
        { 
            jobPath = Beldevo.Brabetra.ElecrocSvc.JobPath(jobID);
            // The old parameters are read from this path, and the result is later saved to it,
            // replacing the old file.
            paramFile = jobPath + "Node" + nodeID + ".xml";
            oldDoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by either file are not
            // fetched while loading.
            oldDoc.XmlResolver = null;
            oldDoc.Load(paramFile);
            newDoc = new XmlDocument();
            newDoc.XmlResolver = null;
            newDoc.Load(jtp.XmlPathName);

            // Version conversions run in list order and before the per-type step, so the type
            // converters below see both documents as already changed by them.
            foreach (IVersionConversation versionConversation in _VersionConversionts)
            {
                versionConversation.Convert(oldDoc, newDoc, jtp);
            }
            // Relies on `jobPath`, `oldDoc` and `newDoc` set above, and saves `newDoc` at the end.
            ConvertJtpParam(jobID, nodeID, jtp, editon);
        }

        private void ConvertJtpParam(int jobID, int nodeID, Beldevo.Brabetra.DBSvc.JTPClass jtp, ArcFileEdition editon)
        {
            // Each listed `JtpType` value selects one converter. A value not listed copies nothing
            // from the old file, but the template, as changed by the version conversions, is still
            // saved over the node file.
            switch (jtp.JtpType)
            {
                case 100: //归一化处理
                    ConvertNormalizerParam(oldDoc, newDoc);
                    break;
                case 16:
                    ConvertPreflightParam(oldDoc, newDoc);
                    break;
                case 18:
                    ConvertTrapParam(oldDoc, newDoc);
                    break;
                case 9:
                    ConvertImposerParam(oldDoc, newDoc, jobPath);
                    break;
                case 14:
                    ConvertReplateParam(oldDoc, newDoc);
                    break;
                case 160:
                    ConvertPrinterParam(oldDoc, newDoc);
                    break;
                case 161:
                    ConvertColorPrintParam(oldDoc, newDoc);
                    break;
                case 164:
                    ConvertProofParam(oldDoc, newDoc, editon);
                    break;
                case 165:
                    ConvertProof2Param(oldDoc, newDoc);
                    break;
                case 162:
                    ConvertScreenParam(oldDoc, newDoc, editon, jtp.JtpID);
                    break;
                case 47:
                    Convert8BitTiffParam(oldDoc, newDoc);
                    break;
                case 41:
                    ConvertPdfExportParam(oldDoc, newDoc);
                    break;
                case 42:
                    ConvertPdfMergeParam(oldDoc, newDoc);
                    break;
                case 43:
                    ConvertPdf2EpsParam(oldDoc, newDoc);
                    break;
                case 44:
                    ConvertTiffExportParam(oldDoc, newDoc);
                    break;
                case 166:
                    ConvertDeviceOutputParam(oldDoc, newDoc);
                    break;
                case 19:
                    ConvertPDFToolsParam(oldDoc, newDoc);
                    break;
                case 20:
                    ConvertDoubleBurnParam(oldDoc, newDoc);
                    break;
            }
            // Runs for every type, including unlisted ones and the proof editions that return
            // early, so the node file always ends up holding the new document.
            newDoc.Save(paramFile);
        }

        private void ConvertNodeAttribute(XmlDocument oldDoc, XmlDocument newDoc, string xpath)
        {
            // An empty exclusion list means every template attribute except `Class` and `ID` may
            // take its old value.
            ConvertNodeAttribute(oldDoc, newDoc, xpath, new string[] { });
        }

        private void ConvertNodeAttribute(XmlDocument oldDoc, XmlDocument newDoc, string xpath, string[] exceptAttr)
        {
            // The same XPath is resolved in both documents. If either side lacks the element,
            // nothing is copied and the template values stay.
            XmlElement oldEle = (XmlElement)oldDoc.SelectSingleNode(xpath);
            XmlElement ele = (XmlElement)newDoc.SelectSingleNode(xpath);
            if (oldEle == null || ele == null) return;
            ConvertNodeAttribute(oldEle, ele, exceptAttr);
        }

        private void ConvertNodeAttribute(XmlElement oldEle, XmlElement ele)
        {
            ConvertNodeAttribute(oldEle, ele, new string[] { });
        }

        /// <summary>
        /// Only attributes already present on the new element are considered, so attributes that
        /// exist only in the old element are dropped. For example, with template `&lt;X A="1" B="2"
        /// ID="n"/&gt;` and old `&lt;X A="5" B="" C="9" ID="o"/&gt;`, the result is `A="5" B="2"
        /// ID="n"` and `C` is not added.
        /// </summary>
        private void ConvertNodeAttribute(XmlElement oldEle, XmlElement newEle, string[] exceptAttr)
        {
            if (oldEle == null || newEle == null) return;
            // Elements with different tag names are left untouched, which keeps a misaligned XPath
            // or child match from copying unrelated values.
            if (oldEle.Name != newEle.Name) return;
            // `SetAttribute` on a name the element already has only changes its value, so the
            // attribute collection being enumerated keeps its size.
            foreach (XmlAttribute newAttr in newEle.Attributes)
            {
                string name = newAttr.Name;
                // `Class` and `ID` always keep the template's values, whatever the old file holds.
                if (name == "Class" || name == "ID")
                {
                    continue;
                }
                if (ArrayUtils.ContainsString(exceptAttr, name))
                {
                    continue;
                }
                // `GetAttribute` returns an empty string for a missing attribute, so the empty
                // test below covers both missing and blank old values; in either case the template
                // default remains.
                string oldValue = oldEle.GetAttribute(name);
                if (oldValue == null || oldValue.Equals(string.Empty)) continue;
                newEle.SetAttribute(name, oldValue);
            }
        }

        /// <summary>
        /// 复制旧节点属性和子节点。
        /// </summary>
        private void CopyFromOldNode(XmlElement oldEle, XmlElement newEle)
        {
            // Unlike the attribute merge, this discards the template's content for this element,
            // including `Class` and `ID`, and takes the old element exactly as it was.
            if (oldEle == null || newEle == null) return;
            //删除新节点的所用属性和子节点
            newEle.RemoveAll();
            //从旧节点复制属性。
            foreach (XmlAttribute oldAttr in oldEle.Attributes)
            {
                // Attribute values are strings, so these are new attributes on the new document
                // holding the same text.
                newEle.SetAttribute(oldAttr.Name, oldAttr.Value);
            }

            //从旧节点复制子节点。
            foreach (XmlNode oldChilde in oldEle.ChildNodes)
            {
                // A node from the old document cannot be appended into the new one directly;
                // `ImportNode` with `deep` set to true creates a full copy owned by the new
                // document.
                XmlNode copyNode = newEle.OwnerDocument.ImportNode(oldChilde, true);
                newEle.AppendChild(copyNode);
              
            }
        }


        /// <param name="xpath">节点所在父节点的路径</param>
        private void ConvertNodeParamAll(XmlDocument oldDoc, XmlDocument newDoc, string xpath)
        {
            // Runs the recursive merge with no subtree excluded.
            ConvertNodeParamAll(oldDoc, newDoc, xpath, new string[] { });
        }

        /// <summary>
        /// 将指定根节点所包含的进行属性转换
        /// </summary>
        /// <param name="xpath">节点所在父节点的路径</param>
        /// <param name="exceptNodes">xpath元素下的指定节点不进行转换</param>
        private void ConvertNodeParamAll(XmlDocument oldDoc, XmlDocument newDoc, string xpath, string[] exceptNodes)
        {
            // Either lookup may return null; the recursive overload then returns without changing
            // anything.
            XmlElement oldEle = (XmlElement)oldDoc.SelectSingleNode(xpath);
            XmlElement ele = (XmlElement)newDoc.SelectSingleNode(xpath);
            ConvertNodeParamAll(oldEle, ele, exceptNodes);
        }


        private void ConvertNodeParamAll(XmlElement oldEle, XmlElement newEle)
        {
            ConvertNodeParamAll(oldEle, newEle, new string[] { });
        }
        /// <summary>
        /// 将指定根节点的下的所有节点进行转换
        /// </summary>
        /// <param name="exceptNodes">xpath元素下的指定节点不进行转换</param>
        private void ConvertNodeParamAll(XmlElement oldEle, XmlElement newEle, string[] exceptNodes)
        {
            // Merges this element's attributes, then walks the template's children and pairs each
            // with the first old child of the same name. The old side only supplies values; the
            // new document's structure decides what exists.
            if (oldEle == null || newEle == null) return;
            // `exceptNodes` holds element names, not attribute names, so the current element's
            // attributes are merged without exclusions.
            ConvertNodeAttribute(oldEle, newEle);//转换当前节点属性
            XmlNodeList nodeList = newEle.ChildNodes;
            if (nodeList == null || nodeList.Count <= 0)
                return;
            foreach (XmlNode node in nodeList)
            {
                string name = node.Name;
                // The same exclusion list is passed down, so a listed name is skipped at every
                // depth, not only directly under the starting element. Skipped subtrees keep the
                // template values unless a caller copies them separately.
                if (exceptNodes != null && ArrayUtils.ContainsString(exceptNodes, name))
                    continue;
                // `"./" + name` matches only direct children, and `SelectSingleNode` returns the
                // first one. If the template has several siblings with the same name, each pulls
                // values from the first old sibling.
                XmlNode oldNode = oldEle.SelectSingleNode("./" + name);
                // A template child with no old counterpart keeps its template defaults.
                if (oldNode == null)
                    continue;
                ConvertNodeParamAll((XmlElement)oldNode, (XmlElement)node, exceptNodes);
            }

        }

        /// <summary>
        /// 归一化参数转化
        /// </summary>
        private void ConvertNormalizerParam(XmlDocument oldDoc, XmlDocument newDoc)
        {
            // Only the attributes of this element are merged; its children are left as in the
            // template.
            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/FZ_PDLToPSConversionParams");

            //PSToPDFConversionParams
            XmlElement oldPSToPDFConversionParams = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/PSToPDFConversionParams");
            XmlElement PSToPDFConversionParams = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool/PSToPDFConversionParams");
            ConvertNodeParamAll(oldPSToPDFConversionParams, PSToPDFConversionParams);

            //FontParams
            XmlElement oldFontParams = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/FontParams");
            XmlElement FontParams = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool/FontParams");
            ConvertNodeParamAll(oldFontParams, FontParams);

            // Merges the first nested `JDF` element under the root, together with its descendants,
            // by name.
            XmlElement oldJDFNodeAudit_40 = (XmlElement)oldDoc.SelectSingleNode("/JDF/JDF");
            XmlElement JDFNodeAudit_40 = (XmlElement)newDoc.SelectSingleNode("/JDF/JDF");
            ConvertNodeParamAll(oldJDFNodeAudit_40, JDFNodeAudit_40);
        }


        #region property of Common.JTP_TYPE_PREFLIGHT

        /// <summary>
        /// 预检参数转化
        /// </summary>
        private void ConvertPreflightParam(XmlDocument oldDoc, XmlDocument doc)
        {
            // The two path attributes are excluded from the generic merge so they can be rebased
            // onto this host below.
            XmlElement oldRealmParams = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/PreflightRealmParams");
            XmlElement RealmParams = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool/PreflightRealmParams");
            ConvertNodeAttribute(oldRealmParams, RealmParams, new string[] { "FZ_Preflight", "FZ_Actionlist" });
            // A UNC path is rebuilt with this machine's host name. For example,
            // `\\oldhost\share\a.cfg` splits at the backslash found from index 2, giving
            // `\share\a.cfg`, and becomes `\\<this host>\share\a.cfg`.
            String attri = oldRealmParams.GetAttribute("FZ_Preflight");
            if (attri != null && attri.StartsWith(@"\\"))
            {
                int index = attri.IndexOf(@"\", 2);
                String localName = System.Net.Dns.GetHostName();
                String cofigPath = @"\\" + localName + attri.Substring(index);
                // The rebased path is only used when that file exists here. Otherwise, as with
                // non-UNC old values, the template's value stays.
                if (File.Exists(cofigPath))
                {
                    RealmParams.SetAttribute("FZ_Preflight", cofigPath);
                }
            }

            // Same host rebasing as above, applied to the action list path.
            attri = oldRealmParams.GetAttribute("FZ_Actionlist");
            if (attri != null && attri.StartsWith(@"\\"))
            {
                int index = attri.IndexOf(@"\", 2);
                String localName = System.Net.Dns.GetHostName();
                String cofigPath = @"\\" + localName + attri.Substring(index);
                if (File.Exists(cofigPath))
                {
                    RealmParams.SetAttribute("FZ_Actionlist", cofigPath);
                }
            }
        }
        #endregion

        #region property of Common.JTP_TYPE_TRAPPING

        /// <summary>
        /// 套印参数转化
        /// </summary>
        private void ConvertTrapParam(XmlDocument oldDoc, XmlDocument doc)
        {
            //TrapRealmParams
            XmlElement oldRealmParams = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/TrapRealmParams");
            XmlElement RealmParams = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool/TrapRealmParams");
            // `FZ_Trap` is excluded from the merge and rebased onto this host only when the
            // rebuilt UNC path exists, following the same steps as the preflight paths.
            ConvertNodeAttribute(oldRealmParams, RealmParams, new string[] { "FZ_Trap" });
            String attri = oldRealmParams.GetAttribute("FZ_Trap");
            if (attri != null && attri.StartsWith(@"\\"))
            {
                int index = attri.IndexOf(@"\", 2);
                String localName = System.Net.Dns.GetHostName();
                String cofigPath = @"\\" + localName + attri.Substring(index);
                if (File.Exists(cofigPath))
                {
                    RealmParams.SetAttribute("FZ_Trap", cofigPath);
                }
            }
        }
        #endregion

        #region property of Common.JTP_TYPE_IMPOSITION

        /// <summary>
        /// 拼版参数转化
        /// </summary>
        private void ConvertImposerParam(XmlDocument oldDoc, XmlDocument doc, string jobPath)
        {
            //拼版参数
            XmlElement oldProductionParams = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/FZ_AutoImpositionParams");
            XmlElement ProductionParams = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool/FZ_AutoImpositionParams");
            // The naming rules and template list are skipped here because they are replaced
            // wholesale just below; a partial merge would leave template children the old file
            // lacked.
            ConvertNodeParamAll(oldProductionParams, ProductionParams, new string[] { "FZ_TemplateList", "FZ_Naming" });

            //命名规则
            XmlElement oldNami = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/FZ_AutoImpositionParams/FZ_Naming");
            XmlElement Nami = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool/FZ_AutoImpositionParams/FZ_Naming");
            // Replaces the template's naming element, with all its children, by the old one.
            CopyFromOldNode(oldNami, Nami);

            //模板
            XmlElement oldTemplateList = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/FZ_AutoImpositionParams/FZ_TemplateList");
            XmlElement TemplateList = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool/FZ_AutoImpositionParams/FZ_TemplateList");
            // Replaces the template list wholesale, so the copied `FileSpec` entries still carry
            // the old file paths until the loop below.
            CopyFromOldNode(oldTemplateList, TemplateList);

            #region 拼版版面文件位置
            //拼版版面文件统一指向作业目录下的同名文件。
            foreach (XmlNode templatePath in doc.SelectNodes("//FileSpec"))
            {
                XmlElement templateElement = (XmlElement)templatePath;
                string FileName = templateElement.GetAttribute("FileName");
                int lastIndex = FileName.LastIndexOf(@"\");
                templateElement.SetAttribute("FileName", jobPath + FileName.Substring(lastIndex + 1));
            }
            #endregion
        }
        #endregion

        #region property of Common.JTP_TYPE_REPLATE
        private void ConvertReplateParam(XmlDocument oldDoc, XmlDocument doc)
        {
            // Only the top-level attributes of this element are merged; children keep the template
            // values.
            ConvertNodeAttribute(oldDoc, doc, "/JDF/ResourcePool/ReplateParams");
        }
        #endregion

        #region property of Common.JTP_TYPE_PRINTER
        private void ConvertPrinterParam(XmlDocument oldDoc, XmlDocument doc)
        {
            // Merges the whole resource pool recursively except the colorant and mark elements,
            // which are then copied wholesale. The exclusion also applies to any deeper elements
            // with those names.
            ConvertNodeParamAll(oldDoc, doc, "/JDF/ResourcePool", new string[] { "ColorantControl", "FZ_MarkParams" });
            XmlElement oldColorantControl = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/ColorantControl");
            XmlElement ColorantControl = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool/ColorantControl");
            CopyFromOldNode(oldColorantControl, ColorantControl);
            ConvertMark(oldDoc, doc);
        }
        #endregion

        #region property of Common.JTP_TYPE_COLORPRINT
        private void ConvertColorPrintParam(XmlDocument oldDoc, XmlDocument doc)
        {
            // Colour printing parameters are converted exactly like printer parameters.
            ConvertPrinterParam(oldDoc, doc);
        } 
        #endregion

        #region property of Common.JTP_TYPE_DM_PROOF

        private void ConvertProofParam(XmlDocument oldDoc, XmlDocument doc,ArcFileEdition edition)
        {
            // For these two editions nothing is copied, so the saved file is the template as left
            // by the version conversions.
            if (edition == ArcFileEdition.Arc_41INT || edition == ArcFileEdition.Arc_41EN) return;//这两个版本的打样参数不需要升级。

            // Must run before the merge, because it rewrites gap values in `oldDoc`, which the
            // merge then copies into the new document.
            updateProofParam(oldDoc, edition);
       
            // Only `WaitEvent` is excluded, so colorant and mark elements are merged first and
            // then replaced wholesale by the next steps.
            ConvertNodeParamAll(oldDoc, doc, "/JDF/ResourcePool", new string[] { "WaitEvent" });
            XmlElement oldColorantControl = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/ColorantControl");
            XmlElement ColorantControl = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool/ColorantControl");
            CopyFromOldNode(oldColorantControl, ColorantControl);
            ConvertMark(oldDoc, doc);
        }
        /// <summary>
        /// 转换4.5COM版本中 GAP的参数，因为45COM中的打样参数单位是毫米，其余的都是1/72英寸。
        /// 所以这里需要转换。
        /// </summary>
        private void updateProofParam(XmlDocument paramDoc,ArcFileEdition edition)
        {
            // Only the 4.5 COM edition stored gaps in millimetres, so the other editions skip the
            // conversion.
            if (edition == ArcFileEdition.Arc_45COM)
            {
                XmlNode Proof2_DeviceSettingNode = paramDoc.SelectSingleNode("/JDF/ResourcePool/Proof2_Params/Proof2_DeviceSetting");
                // When the device setting element is missing, the proof parameters are merged
                // without any unit change.
                if (Proof2_DeviceSettingNode == null) return;
                string[] GAPNames = { "FZ_Gap_X", "FZ_Gap_Y" };
                foreach (string GAPName in GAPNames)
                {
                    XmlAttribute oldGAPAtt = Proof2_DeviceSettingNode.Attributes[GAPName];
                    if (oldGAPAtt != null)
                    {
                        // Invariant culture is used in both directions so a decimal point is read
                        // and written regardless of the machine's locale.
                        float oldGap = float.Parse(oldGAPAtt.Value, System.Globalization.CultureInfo.InvariantCulture);
                        // Millimetres to 1/72 inch; for example, a gap of 10 becomes 10 × 72 /
                        // 25.4 ≈ 28.35.
                        float newGap = oldGap * 72f / 25.4f;
                        oldGAPAtt.Value = newGap.ToString(System.Globalization.CultureInfo.InvariantCulture);   // 不考虑小于0的情况，由调用程序考虑。
                    }
                }
            }

        }


        #endregion

        #region property of Common.JTP_TYPE_DM_PROOF2
        /// <summary>
        /// 转换2.0模拟打样参数
        /// </summary>
        private void ConvertProof2Param(XmlDocument oldDoc, XmlDocument doc)
        {

            // Same merge and colorant replacement as the first proof type, but with no edition
            // check, no gap conversion and no mark copy.
            ConvertNodeParamAll(oldDoc, doc, "/JDF/ResourcePool", new string[] { "WaitEvent" });
            XmlElement oldColorantControl = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/ColorantControl");
            XmlElement ColorantControl = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool/ColorantControl");
            CopyFromOldNode(oldColorantControl, ColorantControl);
        }



        #endregion

        #region property of Common.JTP_TYPE_RIP 

        private void Convert8BitTiffParam(XmlDocument oldDoc, XmlDocument doc)
        {

            // Like the proof merge, and in addition the screening and mark elements are replaced
            // wholesale by the old ones.
            ConvertNodeParamAll(oldDoc, doc, "/JDF/ResourcePool", new string[] { "WaitEvent" });
            XmlElement oldColorantControl = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/ColorantControl");
            XmlElement ColorantControl = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool/ColorantControl");
            CopyFromOldNode(oldColorantControl, ColorantControl);
            XmlElement oldScreeningParams = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/ScreeningParams");
            XmlElement ScreeningParams = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool/ScreeningParams");
            CopyFromOldNode(oldScreeningParams, ScreeningParams);
            ConvertMark(oldDoc, doc);
          
        }

        #endregion

        #region property of Common.JTP_TYPE_SOTR

        private void ConvertScreenParam(XmlDocument oldDoc, XmlDocument newDoc,ArcFileEdition edition,int jtpID)
        {
            // The first three elements take attribute values only, while rendering parameters are
            // merged including children.
            XmlElement oldResourcePoolNode = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool");
            XmlElement newResourcePoolNode = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool");
            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/FontPolicy");
            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/ColorSpaceConversionParams");
            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/Media");

            XmlElement oldRenderingParams = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/RenderingParams");
            XmlElement RenderingParams = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool/RenderingParams");
            ConvertNodeParamAll(oldRenderingParams, RenderingParams);

            XmlElement oldColorantControl = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/ColorantControl");
            XmlElement ColorantControl = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool/ColorantControl");
            // Replaces the template's colorant element wholesale with the old one.
            CopyFromOldNode(oldColorantControl, ColorantControl);

            // Selects the curve folder. `"CMYK"` is chosen only when the old `ProcessColorModel`
            // is exactly `DeviceCMYK`; any other value, or a missing old colorant element, gives
            // `"Gray"`.
            string colorMode = oldColorantControl != null && oldColorantControl.GetAttribute("ProcessColorModel") == "DeviceCMYK" ? "CMYK" : "Gray";

            XmlElement oldTransferCurveSet = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/TransferCurvePool/TransferCurveSet");
            XmlElement TransferCurveSet = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool/TransferCurvePool/TransferCurveSet");
            // Transfer curves are looked up under this JTP's id. The other three sets pass fixed
            // negative ids to `GetCurvePath` instead.
            ConvertCurve(oldTransferCurveSet, TransferCurveSet, jtpID, colorMode);

            XmlElement oldTuneCurveSet = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/TransferCurvePool/TuneCurveSet");
            XmlElement TuneCurveSet = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool/TransferCurvePool/TuneCurveSet");
            ConvertCurve(oldTuneCurveSet, TuneCurveSet, -2, colorMode);

            XmlElement oldIntendedCurveSet = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/TransferCurvePool/IntendedCurveSet");
            XmlElement IntendedCurveSet = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool/TransferCurvePool/IntendedCurveSet");
            ConvertCurve(oldIntendedCurveSet, IntendedCurveSet, -3, colorMode);

            XmlElement oldDotGainCurveSet = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/TransferCurvePool/DotGainCurveSet");
            XmlElement DotGainCurveSet = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool/TransferCurvePool/DotGainCurveSet");
            ConvertCurve(oldDotGainCurveSet, DotGainCurveSet, -3, colorMode);

            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/IccParams");
            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/SeparationControlParams");

            XmlElement oldScreeningParams = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/ScreeningParams");
            XmlElement ScreeningParams = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool/ScreeningParams");
          
            // Runs before the wholesale copy so that attributes present only in the template
            // survive it. For example, an old `<ScreeningParams A="1"/>` with template
            // `<ScreeningParams A="0" B="2"/>` ends up as `A="1" B="2"`.
            addNewAttForOldNode(oldScreeningParams, ScreeningParams);
            CopyFromOldNode(oldScreeningParams, ScreeningParams);
           
           
            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/ImageSetterParams");
            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/InkZoneCalculationParams");

            // Marks are replaced wholesale before the spot colour rule takes its attribute values.
            ConvertMark(oldDoc, newDoc);
            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/SpotColorRule");
        }
        /// <summary>
        /// 为旧参数添加新的节点属性
        /// </summary>
        private void addNewAttForOldNode(XmlNode oldNode, XmlNode newNode)
        {
            // Adds to the old node, in memory only, each template attribute it lacks, using the
            // template's value. Attributes the old node already has keep their old values.
            XmlAttribute newAtt;
            foreach (XmlAttribute newAttr in newNode.Attributes)
            {
                if (oldNode.Attributes[newAttr.Name] == null)
                {
                    // The attribute is created by the old node's own document, because an
                    // attribute from the new document cannot be appended to a node of another
                    // document.
                    newAtt = oldNode.OwnerDocument.CreateAttribute(newAttr.Name);
                    newAtt.Value = newAttr.Value;
                    oldNode.Attributes.Append(newAtt);

                }
            }
        }
        #endregion

        #region property of Common

        /// <summary>
        /// 转换Mark
        /// </summary>
        private void ConvertMark(XmlDocument oldDoc, XmlDocument newDoc)
        {
            // Either element may be missing, in which case `CopyFromOldNode` leaves the template
            // untouched.
            XmlElement oldMarkParams = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool/FZ_MarkParams");
            XmlElement markParams = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool/FZ_MarkParams");
            CopyFromOldNode(oldMarkParams, markParams);
        }

        /// <summary>
        /// 转换曲线
        /// </summary>
        private void ConvertCurve(XmlElement oldCurveEle, XmlElement curveEle, int jtpID, string colorMode)
        {
            // Only the name and path attributes change, and only when the old curve file can be
            // found locally. Otherwise the template's curve remains.
            if (oldCurveEle == null || curveEle == null) return;
            string curveName = oldCurveEle.GetAttribute("Name");
            // The file is checked as `curvePath + curveName + ".crv"` with no separator added. For
            // example, an old name `Std` checks `<curvePath>Std.crv`, and an empty old name checks
            // `<curvePath>.crv`.
            string curvePath = CurveConst.GetCurvePath(jtpID, colorMode);
            if (File.Exists(curvePath + curveName + ".crv"))
            {
                curveEle.SetAttribute("Name", curveName);
                curveEle.SetAttribute("Path", curvePath);
            }
        }
        #endregion

        #region property of Common.JTP_TYPE_PDFExport

        private void ConvertPdfExportParam(XmlDocument oldDoc, XmlDocument newDoc)
        {
            // The renamed options are mapped first. The attribute merge that follows then
            // overwrites any of them with a non-empty old attribute of the same name.
            updatePdfExportorEPS("/JDF/ResourcePool/ExportRealmParams", oldDoc, newDoc);
            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/ExportRealmParams");
        }
        #endregion

        #region property of Common.JTP_TYPE_Merge
        private void ConvertPdfMergeParam(XmlDocument oldDoc, XmlDocument newDoc)
        {
            // Only the attributes of the separation control element are merged.
            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/SeparationControlParams");
        }
        #endregion

        #region property of Common.JTP_TYPE_PDF2EPS

        private void ConvertPdf2EpsParam(XmlDocument oldDoc, XmlDocument newDoc)
        {
            // Uses the same option mapping as PDF export, applied to the EPS element.
            updatePdfExportorEPS("/JDF/ResourcePool/EPSRealmParams", oldDoc, newDoc);
            ConvertNodeAttribute(oldDoc, newDoc, "/JDF/ResourcePool/EPSRealmParams");
        }

        ///<summary>
        /// 计算pdf导出归档插件，和pdf2eps归档插件中 属性的变化，来实现兼容旧参数的功能。
        /// </summary>
        private void updatePdfExportorEPS(string xmlPath, XmlDocument oldDoc, XmlDocument newDoc)
        {

            // Both lookups use the same XPath in the two documents. Only attributes that already
            // exist in the new document are set; none are created.
            XmlNode oldPdfExportorEPS = oldDoc.SelectSingleNode(xmlPath);
            XmlNode newPdfExportorEPS = newDoc.SelectSingleNode(xmlPath);

            #region 优化FZ_OutputName参数的兼容问题
            /*
             * 4.0与4.1版本中参数有差异。添加此项转换。
		       4.0使用FZ_OutputName的值,
		    4.1使用FZ_OutputRename属性值为true时，
		    配置为FZ_OutputNewName:FZ_OutputName, FZ_OverrideName:true, FZ_RetainOrigFileName:false
            */
            XmlAttribute oldFZ_OutputRename = oldPdfExportorEPS.Attributes["FZ_OutputRename"];
            // The old flag must read exactly `true` after trimming; the comparison is
            // case-sensitive.
            if (oldFZ_OutputRename != null
                && oldFZ_OutputRename.Value.Trim() == "true")
            {
                XmlAttribute oldFZ_OutputName = oldPdfExportorEPS.Attributes["FZ_OutputName"];
                // A blank old output name leaves `FZ_OutputNewName` at its template value, but the
                // two flags below are still set.
                if (oldFZ_OutputName != null && oldFZ_OutputName.Value.Trim() != string.Empty)
                {
                    XmlAttribute newFZ_OutputNewName = newPdfExportorEPS.Attributes["FZ_OutputNewName"];
                    if (newFZ_OutputNewName != null)
                    {
                        newFZ_OutputNewName.Value = oldFZ_OutputName.Value;
                    }
                }

                XmlAttribute newFZ_OverrideName = newPdfExportorEPS.Attributes["FZ_OverrideName"];
                if (newFZ_OverrideName != null)
                {
                    newFZ_OverrideName.Value = "true";
                }

                XmlAttribute newFZ_RetainOrigFileName = newPdfExportorEPS.Attributes["FZ_RetainOrigFileName"];
                if (newFZ_RetainOrigFileName != null)
                {
                    newFZ_RetainOrigFileName.Value = "false";
                }
            }
            #endregion

            #region 优化FZ_OutputNewName参数的兼容问题
            /*
           * 4.0与4.1版本中参数有差异。添加此项转换。
		   4.0使用FZ_OutputChangePrefix,
		    4.1使用FZ_OutputChangePrefix原版本属性值:为true并且，FZ_OutputPrefix不为空
		    配置为FZ_OutputNewName:FZ_OutputPrefix, FZ_OverrideName:false, FZ_RetainOrigFileName:false
            */
            XmlAttribute oldFZ_OutputChanagePrefix = oldPdfExportorEPS.Attributes["FZ_OutputChangePrefix"];
            // This block runs after the rename block. When both old flags are `true`, a non-empty
            // prefix replaces the name set above and `FZ_OverrideName` ends up `false`.
            if (oldFZ_OutputChanagePrefix != null
                && oldFZ_OutputChanagePrefix.Value.Trim() == "true")
            {
                XmlAttribute oldFZ_OutputPrefix = oldPdfExportorEPS.Attributes["FZ_OutputPrefix"];
                if (oldFZ_OutputPrefix != null && oldFZ_OutputPrefix.Value.Trim() != string.Empty)
                {
                    XmlAttribute newFZ_OutputNewName = newPdfExportorEPS.Attributes["FZ_OutputNewName"];
                    if (newFZ_OutputNewName != null)
                    {
                        newFZ_OutputNewName.Value = oldFZ_OutputPrefix.Value;
                    }
                }

                XmlAttribute newFZ_OverrideName = newPdfExportorEPS.Attributes["FZ_OverrideName"];
                if (newFZ_OverrideName != null)
                {
                    newFZ_OverrideName.Value = "false";
                }

                XmlAttribute newFZ_RetainOrigFileName = newPdfExportorEPS.Attributes["FZ_RetainOrigFileName"];
                if (newFZ_RetainOrigFileName != null)
                {
                    newFZ_RetainOrigFileName.Value = "false";
                }
            }
            #endregion
        }

        #endregion

        #region property of DEVICE_OUTPUT
        private void ConvertTiffExportParam(XmlDocument oldDoc, XmlDocument doc)
        {
            XmlElement oldJobParams = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool");
            XmlElement JobParams = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool");
            // Recursively merges the whole resource pool by element name, skipping `WaitEvent`
            // subtrees; nothing is copied wholesale.
            ConvertNodeParamAll(oldJobParams, JobParams, new string[] { "WaitEvent" });

 
        }

        private void ConvertDeviceOutputParam(XmlDocument oldDoc, XmlDocument doc)
        {
            XmlElement oldJobParams = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool");
            XmlElement JobParams = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool");
            // Same whole-pool merge as TIFF export, keeping the template's `WaitEvent` subtrees.
            ConvertNodeParamAll(oldJobParams, JobParams, new string[] { "WaitEvent" });
        }

        #endregion

        #region property of Common.JTP_TYPE_PDFTOOLS
        private void ConvertPDFToolsParam(XmlDocument oldDoc, XmlDocument doc)
        {
            XmlElement oldPdfToolsDoc = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool");
            XmlElement pdfToolsDoc = (XmlElement)doc.SelectSingleNode("/JDF/ResourcePool");
            // Whole-pool recursive merge, with the template's `WaitEvent` elements left as they
            // are.
            ConvertNodeParamAll(oldPdfToolsDoc, pdfToolsDoc, new string[] { "WaitEvent" });
        }
        #endregion

        #region property of Common.JTP_TYPE_DOUBLE_BURN
        private void ConvertDoubleBurnParam(XmlDocument oldDoc, XmlDocument newDoc)
        {
            XmlElement oldJobParams = (XmlElement)oldDoc.SelectSingleNode("/JDF/ResourcePool");
            XmlElement jobParams = (XmlElement)newDoc.SelectSingleNode("/JDF/ResourcePool");
            // Whole-pool recursive merge, excluding `WaitEvent` at every depth.
            ConvertNodeParamAll(oldJobParams, jobParams, new string[] { "WaitEvent" });
        }
        #endregion
       
    }
}
