/*
 * Serves the spot-color management page. Page_Load writes an OK status line and then runs the
 * handler named by act, which appends its reply or changes files. Rule files are .spt files in the
 * spot-rule folder. Handlers that take a name resolve it through GetRuleFilePath or IsUnderDir,
 * keeping it inside that folder. Uploaded rules in the [SpotEdit] layout are rewritten in place to
 * the [SpotColorRule] layout by Rip2Elecroc, while Update writes color values into the
 * SpecialColor table. Any exception replaces the buffered reply with an error report.
 */
using System;
using System.Collections;
using System.IO;
using System.Web.UI;

using Beldevo.Brabetra.Client.Common;
using Beldevo.Brabetra.DBSvc;

namespace Beldevo.Brabetra.Client
{
    /// <summary>
    /// 专色管理界面的Web服务器端
    /// </summary>
    public class SpotColor : Page
    {
        #region Methods
        /// <summary>
        /// A missing act returns an empty reply. Otherwise RESPONSE_OK is written before dispatch,
        /// so it precedes every handler's output, and an unknown act throws so the client gets an
        /// error reply.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            string act = Request.Params.Get("act");
            if (null == act)
            {
                return;
            }

            Response.Output.WriteLine(ServerConst.RESPONSE_OK);

            try
            {
                if (act == "update")
                {
                    Update();
                }
                else if (act == "getRuleFileList")
                {
                    GetRuleFileList();
                }
                else if (act == "getRulesData")
                {
                    GetRulesData();
                }
                else if (act == "deleteRuleFile")
                {
                    DeleteRuleFile();
                }
                else if (act == "export")
                {
                    ExportSpotRule();
                }
                else if (act == "import")
                {
                    ImportSpotRule();
                }
                else if (act == "saveRuleFile")
                {
                    String ruleFile = Request.Params.Get("ruleFile");
                    SaveRuleFile(ruleFile);
                }
                else if (act == "uploadRule")
                {
                    UploadRule();
                }
                else if (act == "checkExists")
                {
                    CheckExists();
                }
                else if (act == "removeRules")
                {
                    RemoveRules();
                }
                else
                {
                    throw new Exception("Illegal Argument Exception");
                }

            }
            catch (ExceptionBase e1)
            {
                // ExceptionBase writes its own reply format; any other exception sends
                // RESPONSE_ERROR followed by the exception's full text.
                Response.ClearContent();
                e1.WriteTo(Response.Output);
            }
            catch (Exception e2)
            {
                Response.ClearContent();
                Response.Output.WriteLine(ServerConst.RESPONSE_ERROR);
                Response.Output.WriteLine(e2);
            }
        }

        private void Update()
        {
            AccessDB db = AccessDB.CreateInstance();
            string name = Request.Params.Get("name");
            // Floats are parsed with the invariant culture, so "0.5" reads the same on any server
            // locale. A missing parameter makes Parse throw before any SQL runs.
            float c = float.Parse(Request.Params.Get("c"), System.Globalization.CultureInfo.InvariantCulture);
            float m = float.Parse(Request.Params.Get("m"), System.Globalization.CultureInfo.InvariantCulture);
            float y = float.Parse(Request.Params.Get("y"), System.Globalization.CultureInfo.InvariantCulture);
            float k = float.Parse(Request.Params.Get("k"), System.Globalization.CultureInfo.InvariantCulture);
            float angle = float.Parse(Request.Params.Get("angle"), System.Globalization.CultureInfo.InvariantCulture);
            int type = int.Parse(Request.Params.Get("type"));

            // Doubling quotes keeps a name such as Dark'Blue a valid SQL literal: 'Dark''Blue'.
            string sqlName = name == null ? null : name.Replace("'", "''");

            // Formatting with the invariant culture writes decimals with a dot, as the SQL text
            // needs.
            string sqlString = String.Format(System.Globalization.CultureInfo.InvariantCulture,
                "UPDATE SpecialColor SET Cyan={0},Magenta={1},Yellow={2},Black={3},Angle={4} WHERE SpecialColorName='{5}' and CatIndex={6}", 
                c, m, y, k, angle, sqlName, type);
            // A result of zero or less counts as no row for this name and CatIndex, so the color
            // is inserted with isOutput set to 1.
            if (db.Execute(sqlString) <= 0)
            {
                db.Execute(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "INSERT SpecialColor(SpecialColorName,isOutput,Cyan,Magenta,Yellow,Black,Angle,CatIndex) VALUES('{0}',{1},{2},{3},{4},{5},{6},{7})",
                    sqlName, 1, c, m, y, k, angle, type));
            }
        }

        private void GetRuleFileList()
        {
            String dir = SpotConst.GetSpotRuleDir();
            String[] pathes = Directory.GetFiles(dir, "*.spt");
            foreach (String path in pathes)
            {
                FileInfo info = new FileInfo(path);
                // The .spt pattern guarantees a dot, so the name is cut before its last dot:
                // "Rule1.spt" is listed as Rule1@time.
                int suffixIndex = info.Name.LastIndexOf('.');
                Response.Output.WriteLine(info.Name.Substring(0, suffixIndex) + "@" + DateTimeUtils.FormatTime(info.LastWriteTime));
            }
        }

        /// <summary>
        /// Compares absolute paths by case-insensitive prefix, so ".." segments are resolved before
        /// the test.
        /// </summary>
        private static bool IsUnderDir(String dir, String path)
        {
            String baseDir = Path.GetFullPath(dir);
            return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Example: "Rule1" becomes Rule1.spt in the rule folder. A name that climbs out of the
        /// folder throws, and Page_Load reports that as an error.
        /// </summary>
        private static String GetRuleFilePath(String name)
        {
            String dir = SpotConst.GetSpotRuleDir();
            String path = dir + name + ".spt";
            if (!IsUnderDir(dir, path))
            {
                throw new Exception("Illegal Argument Exception");
            }
            return path;
        }

        private void GetRulesData()
        {
            String filePath = Request.Params.Get("ruleFile");
            filePath = GetRuleFilePath(filePath);
            // Encoding.Default matches the encoding SaveRuleFile writes with.
            IOUtils.WriteTxtFileToStream(filePath, Response.Output, System.Text.Encoding.Default);
        }

        private void DeleteRuleFile()
        {
            String filePath = Request.Params.Get("ruleFile");
            filePath = GetRuleFilePath(filePath);
            // A missing file is not an error; the reply is the status line alone.
            if(File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        private void ExportSpotRule()
        {
            String fileName = Request.Params.Get("fileName");
            String filePath = GetRuleFilePath(fileName);

            // Clearing the buffered status line leaves only the raw file bytes in the reply.
            Response.ClearContent();
            IOUtils.WriteFileToStream(filePath, Response.OutputStream);
        }

        private void ImportSpotRule()
        {
            String fileName = Request.Params.Get("fileName");
            
            String filePath = GetRuleFilePath(fileName);

            // The body is stored as is: no header is added, unlike SaveRuleFile, and no conversion
            // runs, unlike UploadRule.
            IOUtils.WriteDataFromStream(Request.InputStream, filePath);
        }

        private void SaveRuleFile(String fileName)
        {
            
            StreamWriter writer = null;
            StreamReader reader = null;

            try
            {
                // The path is resolved inside try, so a rejected name still reaches finally, with
                // both streams null.
                fileName = GetRuleFilePath(fileName);
                reader = new StreamReader(Request.InputStream);
                // FileMode.Create replaces any existing rule. The header line goes first, then
                // each body line is copied with the writer's line ending.
                writer = new StreamWriter(new FileStream(fileName, FileMode.Create), System.Text.Encoding.Default);
                writer.WriteLine("[SpotColorRule]");

                String line = "";
                while ((line=reader.ReadLine()) != null)
                {
                    writer.WriteLine(line);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }

                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        private void UploadRule()
        {
            String ruleName = Request.Params.Get("ruleName");
            string mode = Request.Params.Get("mode");

            // Mode "0" starts the file afresh and any other value appends, so a rule can be built
            // over several requests; a missing mode throws.
            FileMode fileMode = mode.Equals("0") ? FileMode.Create : FileMode.Append;

            String path = GetRuleFilePath(ruleName);
            FileStream stream = null;
            byte[] buf = new byte[128 * 1024];

            try
            {
                stream = new FileStream(path, fileMode);

                // Copies the body in 128 KB chunks until Read returns zero.
                while (true)
                {
                    int l = Request.InputStream.Read(buf, 0, buf.Length);
                    if (l <= 0)
                    {
                        break;
                    }
                    stream.Write(buf, 0, l);
                }
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }

            //转换为Elecroc格式规则
            Rip2Elecroc(path);

            // Rip2Elecroc runs after every chunk but converts only while the first line is
            // [SpotEdit]; once converted, later appended chunks stay as sent. This OK follows the
            // one Page_Load wrote, so success gives two OK lines.
            Response.Output.WriteLine(ServerConst.RESPONSE_OK);
        }

        /// <summary>
        /// 专色规则文件 Rip-->Elecroc
        /// </summary>
        /// <param name="filePath"></param>
        private void Rip2Elecroc(string filePath)
        {
            StreamReader reader = null;
            StreamWriter writer = null;

            try
            {
                reader = new StreamReader(filePath);
                String line = reader.ReadLine();
                // Only a file whose first line is exactly [SpotEdit] is converted; any other file,
                // including an empty one, is left untouched. The early return still runs finally
                // but skips the file swap at the end.
                if (line == null || !line.Equals("[SpotEdit]"))
                {
                    return;
                }

                Hashtable orgRules = new Hashtable();
                ArrayList secondRules = new ArrayList();
                ArrayList theRest = new ArrayList();

                while ((line = reader.ReadLine()) != null)
                {
                    //Custom_1=Custom_1/0.09/2/55.45/0
                    String[] vals = line.Split('=');
                    // Every later line needs an '='. The text after it is split on '/', with the
                    // rule name in field 0.
                    String[] rule = vals[1].Split('/');

                    // Six fields make a base rule with CMYK in fields 2 to 5. Field 1 equal to "2"
                    // marks a name-only rule, and anything else refers to the base rule named in
                    // field 2. Example: A=A/x/10/20/30/40, B=B/1/A and C=C/2 become
                    // A=0/10:20:30:40, B=1/A/10:20:30:40 and C=2.
                    if (rule.Length == 6)
                    {
                        Rule r = new Rule(rule[0], rule[2], rule[3], rule[4], rule[5]);
                        // Hashtable.Add throws on a repeated base-rule name, and the file then
                        // stays unconverted.
                        orgRules.Add(rule[0], r);
                    }
                    else if (rule[1] == "2")
                    {
                        Rule r = new Rule(rule[0]);
                        secondRules.Add(r);
                    }
                    else
                    {
                        Rule r = new Rule(rule[0], rule[2]);
                        theRest.Add(r);
                    }
                }

                //输出为Elecroc格式
                writer = new StreamWriter(filePath + ".elecroc");
                writer.WriteLine("[SpotColorRule]");
                // Base rules are written in Hashtable order, not file order, followed by the
                // referring rules and then the name-only rules.
                foreach (Object o in orgRules.Values)
                {
                    Rule r = (Rule)o;
                    writer.WriteLine(r.name + "=0/" + r.GetCMYK());
                }

                foreach (Object o in theRest)
                {
                    Rule r = (Rule)o;
                    // The referenced name must be a base rule; otherwise the conversion throws.
                    string cmyk = ((Rule)orgRules[r.sub]).GetCMYK();
                    writer.WriteLine(r.name + "=1/" + r.sub + "/" + cmyk);
                }

                foreach (Object o in secondRules)
                {
                    Rule r = (Rule)o;
                    writer.WriteLine(r.name + "=2");
                }

            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }

                if (writer != null)
                {
                    writer.Close();
                }
            }

            // This is reached only after a successful conversion with both streams closed; the
            // converted copy then replaces the uploaded file.
            File.Delete(filePath);
            File.Move(filePath + ".elecroc", filePath);
        }

        /// <summary>
        /// Holds one parsed rule. The constructor used decides which fields are set, and the rest
        /// stay null.
        /// </summary>
        class Rule
        {
            public String name;
            public String sub;

            public String c, m, y, k;

            public Rule(String name, String c, String m, String y, String k)
            {
                this.name = name;
                this.c = c;
                this.m = m;
                this.y = y;
                this.k = k;
            }

            public Rule(String name, String sub)
            {
                this.name = name;
                this.sub = sub;
            }

            public Rule(String name)
            {
                this.name = name;
            }

            public String GetCMYK()
            {
                // Joins the four values with ':', for example 10:20:30:40; only base rules have
                // them set.
                return c + ":" + m + ":" + y + ":" + k;
            }
        }

        private void CheckExists()
        {
            StreamReader reader = null;

            try
            {
                // Reads one candidate name per body line, and after the status line echoes each
                // name whose .spt file exists inside the rule folder.
                reader = new StreamReader(Request.InputStream);

                string ruleDir = SpotConst.GetSpotRuleDir();
                String name = null;

                while ((name = reader.ReadLine()) != null)
                {
                    if (File.Exists(ruleDir + name + ".spt") && IsUnderDir(ruleDir, ruleDir + name + ".spt"))
                    {
                        Response.Output.WriteLine(name);
                    }
                }

            }
            finally
            {
                reader.Close();
            }
        }

        private void RemoveRules()
        {
            StreamReader reader = null;

            try
            {
                reader = new StreamReader(Request.InputStream);

                string name = null;
                String ruleDir = SpotConst.GetSpotRuleDir(); 
                // Deletes each listed rule that exists inside the rule folder. Names without a
                // file are skipped, and nothing is written beyond the status line.
                while ((name = reader.ReadLine()) != null)
                {
                    String fileName = ruleDir + name + ".spt";
                    if (File.Exists(fileName) && IsUnderDir(ruleDir, fileName))
                    {
                        File.Delete(fileName);
                    }
                }
            }
            finally
            {
                reader.Close();
            }
        }
        #endregion

        #region Web Form Designer generated code
        /// <summary>
        /// Page_Load is private and is attached only in InitializeComponent, so this call is what
        /// lets any act run.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new EventHandler(this.Page_Load);
        }
        #endregion
    }
}
