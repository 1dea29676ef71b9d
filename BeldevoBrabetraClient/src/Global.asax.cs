using System;
using System.Web;
using Beldevo.Brabetra.Backup.Template;
using Beldevo.Brabetra.JTP;
using Beldevo.Brabetra.Process;
using Beldevo.Collections;
using Elecroc.Cache;

namespace Beldevo.Brabetra.Client
{
    /// <summary>
    /// The web service's start. The server's library finds its services in ExtPoint.Services,
    /// where its host registers them: the data context on web.config's database, the server's
    /// folders, the JTPs and their nodes, and the ticket templates of JT's savetemplate and
    /// loadtemplate and of ProofManager's createprooffile.
    /// </summary>
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            ExtPoint.Services.Register<DBContext>(hub => DBContext.Current != null ? new DBContext(DBContext.Current) : new DBContext(Beldevo.Brabetra.Common.DBConnectionString));
            ExtPoint.Services.Register<ISystemPath>(hub => ElecrocSvc.Instance);
            // The JTPs as the database holds them when asked: the workflow server adds and removes them.
            ExtPoint.Services.Register<IIntKeyCache<JTPClass>>(hub =>
            {
                var jtps = new IntKeyCache<JTPClass>();
                using (DBContext db = new DBContext(Beldevo.Brabetra.Common.DBConnectionString))
                    foreach (JTPClass jtp in db.LoadJTP())
                        jtps.Add(jtp.JTPID, jtp);
                return jtps;
            });
            // A node of a JTP's type is a JTP node.
            var nodes = new KeyedPackager<int, INodeResolver>();
            var jtpNode = new NodeResolver(row => new JTPNode(row));
            for (int type = byte.MinValue; type <= byte.MaxValue; type++)
                nodes.Register(type, (INodeResolver)jtpNode);
            ExtPoint.Services.Register<IKeyedPackager<int, INodeResolver>>(nodes);
            ExtPoint.Services.Register<ITicketBackup>(new TicketBackup());
            ExtPoint.Services.Register<CreateProof>(new ProofTicket());
        }
    }
}
