/*
 * Loads the web.config appSettings that switch optimization options and tracing per page, once, in
 * the static constructor. EnableOptimize gates parsing each page's option string into its own
 * dictionary. EnableTrace gates reading each page's trace flag into TraceAspxDict under a fixed
 * lowercase key. Pages then query IsTraceEnable and GetOptimizePropertyTable with their AspxName.
 * A flag counts as on unless it is exactly 0, and per-page settings are never read while their
 * master flag is off.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Configuration;

namespace Beldevo.Brabetra.Client.Common
{
	public static class ServerAppConfig
    {
        /// <summary>
        /// Pages put this prefix on their trace lines.
        /// </summary>
        public const string Trace_Tag = "[Elecroc_WebServer]";

        /// <summary>
        /// This stays false when EnableOptimize is absent.
        /// </summary>
        private static bool m_bOptimizeEnable = false;
        /// <summary>
        /// The per-page option tables are filled by FillProperty with lowercase keys and stay empty
        /// when optimization is off.
        /// </summary>
        private static Dictionary<string, bool> VerifyAspxTable = new Dictionary<string, bool>();
        private static Dictionary<string, bool> ProcessAspxTable = new Dictionary<string, bool>();
        private static Dictionary<string, bool> JtAspxDict = new Dictionary<string, bool>();
        private static Dictionary<string, bool> LicenceAspxDict = new Dictionary<string, bool>();
        private static Dictionary<string, bool> JtparamAspxDict = new Dictionary<string, bool>();
        private static Dictionary<string, bool> PolicyAspxDict = new Dictionary<string, bool>();
        private static Dictionary<string, bool> LocalAspxDict = new Dictionary<string, bool>();
        private static Dictionary<string, bool> JobAspxDict = new Dictionary<string, bool>();
        private static Dictionary<string, bool> ClientManagerAspxDict = new Dictionary<string, bool>();
        private static Dictionary<string, bool> ComposerAspxDict = new Dictionary<string, bool>();

        private static bool m_bTraceEnable = false;
        /// <summary>
        /// Keys are fixed lowercase page names such as clientmanageraspx, matched against the
        /// lowercased name in IsTraceEnable.
        /// </summary>
        private static Dictionary<string, bool> TraceAspxDict = new Dictionary<string, bool>();

        /// <summary>
        /// Runs once per application domain before the class is first used. An exception here, such
        /// as a repeated key in an option string, makes every later use throw
        /// TypeInitializationException.
        /// </summary>
        static ServerAppConfig()
        {
            System.Diagnostics.Trace.WriteLine("ServerAppConfig Start");
            
            InitOptimize();
            InitTrace();

            System.Diagnostics.Trace.WriteLine("ServerAppConfig End");
        }

        private static void InitOptimize()
        {
            System.Collections.Specialized.NameValueCollection appSettings = WebConfigurationManager.AppSettings;

            string strVar = appSettings["EnableOptimize"];
            if (strVar != null)
            {
                // Any value other than 0 turns it on, so false or off also count as on.
                m_bOptimizeEnable = strVar.CompareTo("0") == 0 ? false : true;
            }

            // Per-page option strings are read only when optimization is on.
            if (m_bOptimizeEnable)
            {
                strVar = appSettings["VerifyAspx"];
                if (strVar != null)
                {
                    FillProperty(VerifyAspxTable, strVar);
                }

                strVar = appSettings["ProcessAspx"];
                if (strVar != null)
                {
                    FillProperty(ProcessAspxTable, strVar);
                }

                strVar = appSettings["JtAspx"];
                if (strVar != null)
                {
                    FillProperty(JtAspxDict, strVar);
                }

                strVar = appSettings["LicenceAspx"];
                if (strVar != null)
                {
                    FillProperty(LicenceAspxDict, strVar);
                }

                strVar = appSettings["JtparamAspx"];
                if (strVar != null)
                {
                    FillProperty(JtparamAspxDict, strVar);
                }

                strVar = appSettings["PolicyAspx"];
                if (strVar != null)
                {
                    FillProperty(PolicyAspxDict, strVar);
                }

                strVar = appSettings["LocalAspx"];
                if (strVar != null)
                {
                    FillProperty(LocalAspxDict, strVar);
                }

                strVar = appSettings["JobAspx"];
                if (strVar != null)
                {
                    FillProperty(JobAspxDict, strVar);
                }

                strVar = appSettings["ClientManagerAspx"];
                if (strVar != null)
                {
                    FillProperty(ClientManagerAspxDict, strVar);
                }

                strVar = appSettings["ComposerAspx"];
                if (strVar != null)
                {
                    FillProperty(ComposerAspxDict, strVar);
                }
            }
        }

        private static void InitTrace()
        {
            System.Collections.Specialized.NameValueCollection appSettings = WebConfigurationManager.AppSettings;

            string strVar = appSettings["EnableTrace"];
            if (strVar != null)
            {
                m_bTraceEnable = strVar.CompareTo("0") == 0 ? false : true;
            }

            if (m_bTraceEnable)
            {
                strVar = appSettings["VerifyTrace"];
                if (strVar != null)
                {
                    // Each key comes from one fixed setting, so no duplicate can occur here.
                    TraceAspxDict.Add("verifyaspx", strVar.CompareTo("0") == 0 ? false : true);
                }

                strVar = appSettings["ProcessTrace"];
                if (strVar != null)
                {
                    TraceAspxDict.Add("processaspx", strVar.CompareTo("0") == 0 ? false : true);
                }

                strVar = appSettings["JtTrace"];
                if (strVar != null)
                {
                    TraceAspxDict.Add("jtaspx", strVar.CompareTo("0") == 0 ? false : true);
                }

                strVar = appSettings["LoginTrace"];
                if (strVar != null)
                {
                    TraceAspxDict.Add("loginaspx", strVar.CompareTo("0") == 0 ? false : true);
                }

                strVar = appSettings["LicenceTrace"];
                if (strVar != null)
                {
                    TraceAspxDict.Add("licenceaspx", strVar.CompareTo("0") == 0 ? false : true);
                }

                strVar = appSettings["LocalTrace"];
                if (strVar != null)
                {
                    TraceAspxDict.Add("localaspx", strVar.CompareTo("0") == 0 ? false : true);
                }

                strVar = appSettings["JtparamTrace"];
                if (strVar != null)
                {
                    TraceAspxDict.Add("jtparamaspx", strVar.CompareTo("0") == 0 ? false : true);
                }

                strVar = appSettings["PolicyTrace"];
                if (strVar != null)
                {
                    TraceAspxDict.Add("policyaspx", strVar.CompareTo("0") == 0 ? false : true);
                }

                strVar = appSettings["JobTrace"];
                if (strVar != null)
                {
                    TraceAspxDict.Add("jobaspx", strVar.CompareTo("0") == 0 ? false : true);
                }

                strVar = appSettings["ClientManagerTrace"];
                if (strVar != null)
                {
                    TraceAspxDict.Add("clientmanageraspx", strVar.CompareTo("0") == 0 ? false : true);
                }

                strVar = appSettings["ComposerTrace"];
                if (strVar != null)
                {
                    TraceAspxDict.Add("composeraspx", strVar.CompareTo("0") == 0 ? false : true);
                }
            }
        }

        /// <summary>
        /// This is the master switch only; pages use the overload below to check their own flag.
        /// </summary>
        public static bool IsTraceEnable()
        {
            return m_bTraceEnable;
        }

        /// <summary>
        /// Returns true only when tracing is on globally and the page has an entry set to on; a
        /// page missing from TraceAspxDict gets false.
        /// </summary>
        public static bool IsTraceEnable(string strAspxName)
        {
            bool bTraceEnable = false;

            if (m_bTraceEnable)
            {
                bool bSet = false;
                if (TraceAspxDict.TryGetValue(strAspxName.ToLower(), out bSet))
                {
                    bTraceEnable = bSet;
                }
            }

            return bTraceEnable;
        }

        public static bool IsOptimizeEnable()
        {
            return m_bOptimizeEnable;
        }

        /// <summary>
        /// Compares the name without regard to case against each page class's AspxName and returns
        /// that page's table, which may be empty. An unknown name returns null, which ClientManager
        /// checks.
        /// </summary>
        public static Dictionary<string, bool> GetOptimizePropertyTable(string strApsxName)
        {
            if (string.Compare(strApsxName, ProcessInfo.AspxName, true) == 0)
            {
                return ProcessAspxTable;
            }
            else if (string.Compare(strApsxName, Beldevo.Brabetra.Client.JT.AspxName, true) == 0)
            {
                return JtAspxDict;
            }
            else if (string.Compare(strApsxName, Beldevo.Brabetra.Client.verify.AspxName, true) == 0)
            {
                return VerifyAspxTable;
            }
            else if (string.Compare(strApsxName, Beldevo.Brabetra.Client.StdJDF.Licence.AspxName, true) == 0)
            {
                return LicenceAspxDict;
            }
            else if (string.Compare(strApsxName, Beldevo.Brabetra.Client.JTPPram.AspxName, true) == 0)
            {
                return JtparamAspxDict;
            }
            else if (string.Compare(strApsxName, Beldevo.Brabetra.Client.policy.AspxName, true) == 0)
            {
                return PolicyAspxDict;
            }
            else if (string.Compare(strApsxName, Beldevo.Brabetra.Client.LocalRes.AspxName, true) == 0)
            {
                return LocalAspxDict;
            }
            else if (string.Compare(strApsxName, Beldevo.Brabetra.Client.Job.AspxName, true) == 0)
            {
                return JobAspxDict;
            }
            else if (string.Compare(strApsxName, Beldevo.Brabetra.Client.ClientManager.AspxName, true) == 0)
            {
                return ClientManagerAspxDict;
            }
            else if (string.Compare(strApsxName, Beldevo.Brabetra.Client.Composer.AspxName, true) == 0)
            {
                return ComposerAspxDict;
            }

            return null;
        }

        /// <summary>
        /// Parses semicolon-separated {key,value} pairs into the table. For
        /// {VerifyCMF,1};{VerifyCFG,0} each entry loses its braces, is split on the comma and is
        /// stored as verifycmf=true and verifycfg=false.
        /// </summary>
        private static void FillProperty(Dictionary<string, bool> proertyTable, string strProperty)
        {
            //{VerifyCMF,1};{VerifyCFG,1}
            strProperty = strProperty.Trim();
            // Five characters is the shortest complete entry, {a,1}.
            if (strProperty.Length < 5)
            {
                return;
            }
            // Empty pieces from doubled or trailing semicolons are dropped.
            string[] keyValues = strProperty.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string theVal in keyValues)
            {
                string strKeyVal = theVal.Trim();
                int valLen = strKeyVal.Length;

                //{VerifyCMF,1}
                if (valLen > 2 && strKeyVal[0] == '{' && strKeyVal[valLen - 1] == '}')
                {
                    strKeyVal = strKeyVal.Substring(1, valLen - 2);

                    // VerifyCMF,1
                    string[] keyVal = strKeyVal.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    // Entries without both braces, or with other than two comma parts such as
                    // {a,1,2}, are skipped silently.
                    if (keyVal.Length == 2)
                    {
                        // Keys are lowercased but not trimmed, so { a,1} stores the key " a".
                        string key = keyVal[0].ToLower();
                        short nVal = 0;
                        // A value that does not parse as a short drops the entry; any nonzero
                        // value means on.
                        bool bParse = short.TryParse(keyVal[1], out nVal);
                        if (bParse)
                        {
                            // Add throws on a repeated key such as {A,1};{a,0}, which fails the
                            // static constructor.
                            proertyTable.Add(key, (nVal == 0) ? false : true);
                        }
                    }
                }
            }
        }
    }
}
