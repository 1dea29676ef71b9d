using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;

namespace Brabetra.Tests.Web
{
    /// <summary>
    /// The web service as scripts/start-web.sh starts it (fastcgi-mono-server4 behind nginx). It is
    /// started when it does not run yet, and then stopped at the end.
    /// </summary>
    public class WebHost : IDisposable
    {
        public readonly string Root;
        public readonly string Url;
        readonly bool started;

        public WebHost()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Brabetra.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            Root = dir;
            started = Run("-c", "[ -f run/web/fastcgi.pid ] && kill -0 $(cat run/web/fastcgi.pid)") != 0;
            if (Run("scripts/start-web.sh") != 0)
                throw new InvalidOperationException("scripts/start-web.sh failed");
            Url = File.ReadAllText(Path.Combine(Root, "run/web/url")).Trim();
        }

        /// <summary>A folder of the server (run/server/...).</summary>
        public string Server(string relative)
        {
            return Path.Combine(Root, "run/server", relative);
        }

        /// <summary>Asks the page; with a body the request is a POST.</summary>
        public string Get(string pathAndQuery, string body = null)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                string url = Url + pathAndQuery;
                return (body == null ? client.DownloadString(url) : client.UploadString(url, body)).Replace("\r\n", "\n");
            }
        }

        /// <summary>A job of that name made by job.aspx's create act; answers its ID.</summary>
        public int CreateJob(string name)
        {
            string info = Get("job.aspx?act=create", "[JobInfo]\nJobName=" + name + "\nCreator=tester\nUserID=1\nPlanFinishTime=2026-01-01\n");
            if (!info.StartsWith("0\n[JobInfo]\nJobID="))
                throw new InvalidOperationException(info);
            return int.Parse(info.Split('\n')[2].Substring(6));
        }

        int Run(params string[] args)
        {
            var psi = new ProcessStartInfo("bash", string.Join(" ", Array.ConvertAll(args, a => "'" + a.Replace("'", "'\\''") + "'")))
            {
                WorkingDirectory = Root,
                UseShellExecute = false,
            };
            using (Process p = Process.Start(psi))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        public void Dispose()
        {
            if (started)
                Run("scripts/start-web.sh", "stop");
        }
    }
}
