/*
 * Adds a RIP step that checks each page's embedded PDF version against a kernel version before
 * screening. The plugin chains a Filter when the host starts, and the Filter adds a Participant
 * only for items whose RipDotParam has NoBlank set. The Participant's RipParam may first write the
 * job ticket to a network share when IccParams has UseInkSave. It then runs the version check if
 * ScreeningParams has FZ_CheckKernelVersion set to true. The kernel version comes from the
 * registry for a remote JTP host or from kernels.ini on this machine, and it is cached in static
 * fields that all instances share. A missing or different page version is reported and the item is
 * aborted.
 */
using System;
using System.Linq;
using System.Text;
using Beldevo.Workflow.Process.RIP.Ticket;
using Beldevo.Brabetra.JTP.Screen;
using Beldevo.PUP;
using Beldevo.Workflow.Process;
using Beldevo.Interop;
using Beldevo.RIP;
using Beldevo.Workflow.Process.RIP;
using Beldevo.Workflow.Resource;
using System.IO;
using Beldevo.Brabetra.Client;
using System.Xml;
using Microsoft.Win32;
using Beldevo.Brabetra.JTP;

namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
    [Serializable]
    public class PICheckKernelVersion : IPlugin ,IPluginInit
    {
        /// <summary>
        /// These statics are shared by every plugin instance and participant. The constructor
        /// clears getVersion, so the next checked job reads the kernel version again even when the
        /// host and JTP id are unchanged.
        /// </summary>
        public static bool initialized;
        public static bool checkVersion;
        public static bool getVersion;
        public static string machineName;
        public static int PDFVersion;
        private static uint versionJtpID;

        public PICheckKernelVersion()
        {
            PICheckKernelVersion.initialized = false;
            PICheckKernelVersion.getVersion = false;
        }

        public void Initiate(IProcessHost host)
        {
            // The filter is chained into the host's filters when the host raises Starting, not
            // when Initiate is called.
            host.Starting += (o, a) => {
                FilterChain.Chain(host.Filters(), new Filter());
            };
        }
        public void Shutdown(IProcessHost host)
        {
        }
        public void Install(IPlugSite site)
        {
            site.RegisterActSink(this);
        }
        public void Uninstall(IPlugSite site)
        {
        }
        private class Participant : RipParticipant
        {
            public override int Ordinal { get { return -35; } }
            public static void GetHostName(OperItem operItem)
            {
                // Takes the text after the two leading characters and up to the separator before
                // "Jobs": for \\srv\Jobs\a.jdf, IndexOf gives 6 and the length 6 - 3 = 3 yields
                // "srv". If "Jobs" is absent, IndexOf returns -1, the length is negative and
                // Substring throws.
                PICheckKernelVersion.machineName = operItem.JDFile.Substring(2, operItem.JDFile.IndexOf("Jobs") - 3);
            }
            public override void RipParam(ContextDict context, ref RipItem item)
            {
                base.RipParam(context, ref item);

                var work_item = context.Find<IRipWorkInfo>();
                var oper = work_item.Oper;
                bool bSave = false;
                // If the JDF has no IccParams element, bSave stays false and no ticket is written.
                XmlElement elem = oper.Jdf.DocumentElement.SelectSingleNode(".//IccParams") as XmlElement;
                if (elem != null)
                {
                    bSave = elem.JDFBool("UseInkSave");
                }
                if (bSave)
                {
                    // SaveJobInfo swallows its own exceptions, so a failed ticket write does not
                    // stop the version check that follows.
                    SaveJobInfo(context, item, work_item.Sheet.FaceName);
                }
                // CheckKernelVersion reads ScreeningParams from the JDF, so that element must be
                // present. The result is also kept in the static checkVersion.
                PICheckKernelVersion.checkVersion = CheckKernelVersion(oper);
                if (!PICheckKernelVersion.checkVersion)
                    return;
                // The kernel version is read once and cached in the static PDFVersion until a new
                // instance resets getVersion or the job's host or JTP id changes.
                string prevMachine = PICheckKernelVersion.machineName;
                // prevMachine was taken before this call overwrote machineName, which lets the
                // test below detect a host change; host names are compared ignoring case.
                GetHostName(oper);
                if (!PICheckKernelVersion.getVersion || String.Compare(prevMachine, PICheckKernelVersion.machineName, true) != 0 || PICheckKernelVersion.versionJtpID != oper.JtpID)
                    GetKernelVersion(oper);

                // A code of 0 means every page passed, 1 means a page has no embedded version and
                // 2 means a page's version differs; sMsg holds that page's path.
                int iStatCode = 0; string sMsg = "";

                for (int i = 0; i < work_item.Sheet.Pages.Count(); i++)
                {
                    // Mark pages never fail, and the first failing non-mark page ends the loop.
                    // For example, with a cached version of 5 and pages at 5, 0 and 3, the second
                    // page gives code 1. If the kernel version is itself 0, pages at 0 pass.
                    if (work_item.Sheet.Pages[i].IsMark || work_item.Sheet.Pages[i].PDFVersion != PDFVersion)
                    {
                        if (!work_item.Sheet.Pages[i].IsMark && work_item.Sheet.Pages[i].PDFVersion == 0)
                        {
                            iStatCode = 1;
                            sMsg = work_item.Sheet.Pages[i].PathName;
                            break;
                        }
                        else if (!work_item.Sheet.Pages[i].IsMark && work_item.Sheet.Pages[i].PDFVersion != PDFVersion)
                        {
                            iStatCode = 2;
                            sMsg = work_item.Sheet.Pages[i].PathName;
                            break;
                        }
                    }
                }
                // Codes 1 and 2 report the message at level 2 and abort the work item; code 0
                // changes nothing.
                context = ReportCheckVersion(context, sMsg, iStatCode);
            }
            /// <summary>
            /// Any exception raised here, from a missing XML element to an unreachable share, is
            /// caught and ignored.
            /// </summary>
            private void SaveJobInfo(ContextDict context, RipItem item, string filename)
            {
                try
                {
                    var work_item = context.Find<IRipWorkInfo>();
                    RipHold rip = context.Find<RipHold>();
                    var dict = context.RipDict();
                    var resolution = dict.DeviceDict().ResXY();
                    uint jobId = work_item.Oper.ProcID;
                    // The process id goes into the file name only when OverwriteOutputFile is
                    // "false". Otherwise jobId becomes 0, the id is left out and each run reuses
                    // the same file name.
                    bool bAppendProcID = GetAppendProcID(work_item.Oper.Jdf);
                    if (!bAppendProcID)
                    {
                        jobId = 0;
                    }
                    // Only the first value of ResXY is used in the file name, and the share's host
                    // is taken from the RIP resource instance.
                    SaveJobTicket((rip.Rip as IResInst).Host, filename, resolution[0], jobId, item, work_item.Oper.JobName);
                }
                catch (Exception)
                { }
            }
            private bool SaveJobTicket(string host, string filename, float resolution, uint procID, RipItem item, string jobname)
            {
                // The file name is built from the host's Output_FrameBmp share, the job name, the
                // face name and the resolution, plus the process id when it is not 0.
                string strNetPath = procID != 0
                    ? string.Format(@"\\{0}\Output_FrameBmp\\{1}\\{2}_{3}_{4}_ticket.txt", host, jobname, filename, resolution, procID)
                    : string.Format(@"\\{0}\Output_FrameBmp\\{1}\\{2}_{3}_ticket.txt", host, jobname, filename, resolution);
                FileStream fs = new FileStream(strNetPath, FileMode.Create, System.IO.FileAccess.Write);
                StreamWriter m_streamWriter = new StreamWriter(fs);
                m_streamWriter.Flush();
                // Create truncates any existing file, so only the new ticket remains.
                m_streamWriter.BaseStream.Seek(0, SeekOrigin.Begin);
                m_streamWriter.Write(item.ticket);
                m_streamWriter.Flush();
                m_streamWriter.Close();
                return true;
            }
            /// <summary>
            /// The comparison ignores case, so "False" also returns true. Any other value,
            /// including the empty string GetAttribute returns for a missing attribute, returns
            /// false. A missing InkZoneCalculationParams element makes irElem null and GetAttribute
            /// throws.
            /// </summary>
            private bool GetAppendProcID(XmlDocument doc)
            {
                XmlElement irElem = doc.DocumentElement.SelectSingleNode(".//InkZoneCalculationParams") as XmlElement;
                string overWrType = irElem.GetAttribute("OverwriteOutputFile");
                if (string.Compare(overWrType, "false", true) == 0)
                {
                    return true;
                }
                return false;
            }
            private static ContextDict ReportCheckVersion(ContextDict context, string path, int m_bVer)
            {
                var work_item = context.Find<IRipWorkInfo>();
                string strInfo = "";
                switch (m_bVer)
                {
                    case 1:
                        strInfo = path + " " + Resource.NoEmbededVersion;
                        Extension.Report(work_item.Oper, strInfo, 2);
                        work_item.Item.Abort();
                        break;
                    case 2:
                        strInfo = path + " " + Resource.VersionIsDifferent;
                        Extension.Report(work_item.Oper, strInfo, 2);
                        work_item.Item.Abort();
                        break;
                    case 0:
                    default:
                        break;
                }
                return context;
            }

            /// <summary>
            /// Only an attribute equal to "true", ignoring case, enables the check. Every call also
            /// sets initialized as a side effect.
            /// </summary>
            private static bool CheckKernelVersion(OperItem oper)
            {
                XmlElement nd = oper.Jdf.DocumentElement;
                XmlElement irElem = nd.SelectSingleNode(".//ScreeningParams") as XmlElement;
                bool bInitVerCheck = String.Compare(irElem.GetAttribute("FZ_CheckKernelVersion"), "true", true) == 0 ? true : false;
                PICheckKernelVersion.initialized = true;
                return bInitVerCheck;
            }
            /// <summary>
            /// PDFVersion is set to 0 first, so a failed local read leaves 0. Then machineName is
            /// refreshed and the version is read either from the remote registry or from the local
            /// kernels.ini.
            /// </summary>
            public static void GetKernelVersion(OperItem operItem)
            {
                PICheckKernelVersion.PDFVersion = 0;
                GetHostName(operItem);
                if (IsRemoteJTP())
                {
                    // The JTP id forms the key name as four hex digits: id 26 gives PJTP-001a. The
                    // stored value must be an integer, or the cast throws.
                    PICheckKernelVersion.PDFVersion = GetRemoteVersion(operItem.JtpID, "PDFVersion");
                }
                else
                {
                    GetDefaultVersion(out PICheckKernelVersion.PDFVersion);
                }
                if (String.IsNullOrEmpty(PICheckKernelVersion.PDFVersion.ToString()))
                {
                    PICheckKernelVersion.PDFVersion = 0;
                }
                // Storing the JTP id and setting getVersion let later items reuse the cached
                // version until the host or the JTP id changes.
                PICheckKernelVersion.versionJtpID = operItem.JtpID;
                PICheckKernelVersion.getVersion = true;
            }
            public static int GetRemoteVersion(uint jtpID, string name)
            {
                using (RegistryKey retkey = Registry.LocalMachine.OpenSubKey(@"Software\Beldevo\Elecroc"))
                {
                    using (RegistryKey centerReg = retkey.OpenSubKey(string.Format(@"PJTP-{0:x4}\Center\Device", jtpID)))
                    {
                        int produceVer = (int)centerReg.GetValue(name);
                        return produceVer;
                    }
                }
            }
            private static bool IsRemoteJTP()
            {
                // Only a name equal to this machine's name, ignoring case, counts as local; any
                // other name is treated as remote.
                return String.Compare(PICheckKernelVersion.machineName, Environment.MachineName, true) == 0 ? false : true;
            }
            /// <summary>
            /// Reads the name key of the kerneldefault section from kernels.ini on this machine's
            /// share, defaulting to "0"; a non-numeric value parses to 0. The method returns false
            /// only if reading throws, otherwise true whatever value was parsed.
            /// </summary>
            public static bool GetDefaultVersion(out int m_version)
            {
                m_version = 0;
                try
                {
                    string kernelIniFile = "\\\\" + Environment.MachineName;
                    kernelIniFile += @"\Elecroc\Resources\profile\Kernels\kernels.ini";
                    using (StreamReader reader = new StreamReader(kernelIniFile, Encoding.UTF8))
                    {
                        INIFileAccessor configIni = new INIFileAccessor(reader);
                        string defName = configIni.GetValue("kerneldefault", "name", "0");
                        int.TryParse(defName, out m_version);
                        reader.Close();
                        if (m_version != 0)
                        {
                            return true;
                        }
                    }
                }
                catch
                {
                    return false;
                }
                return true;
            }
        }

        private class Filter : RipFilter
        {
            public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context)
            {
                IRipParticipant participant = base.Init(rip, item, context);
                // When NoBlank is not set, the base participant is returned without the version
                // check.
                RipDotParam paramImp = item.StepDict().Find<RipDotParam>();
                if (paramImp.NoBlank)
                {
                    participant = FilterChain.Chain(participant, new Participant());
                }
                return participant;
            }
        }
    }
}
