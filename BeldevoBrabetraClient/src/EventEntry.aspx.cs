/*
 * Serves queued events as XML when act is "fetch". The eventID parameter goes to
 * ElecrocSvc.Instance.FetchEvents, and each QueuedEvent writes itself into an Event element under
 * Response/EventList. Other act values get an empty response. On error, ExceptionBase writes
 * itself; any other exception gives "-1" and the message only.
 */
using System;
using System.Xml;
using Beldevo.Brabetra.JobSys;

namespace Beldevo.Brabetra.Client
{
    public partial class EventEntry : System.Web.UI.Page
    {
        private void Page_Load(object sender, EventArgs e)
        {
            String act = Request.Params.Get("act");
            if (act == null) return;
            try
            {
                if (act == "fetch") FetchEvents();
            }
            catch (ExceptionBase ex)
            {
                Response.ClearContent();
                ex.WriteTo(Response.Output);
            }
            catch (Exception ex)
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(ex.Message);
            }
        }

        private void FetchEvents()
        {
            XmlDocument response = new XmlDocument();
            XmlNode rootNode;
            XmlElement nodeEventList;

            // Int32.Parse throws when eventID is missing or not a number, and the error is
            // reported as "-1" with its message.
            int eventID = Int32.Parse(Request.Params["eventID"]);

            QueuedEvent[] qEvents = ElecrocSvc.Instance.FetchEvents(eventID);
            response.LoadXml("<Response />");
            rootNode = response.DocumentElement;
            nodeEventList = (XmlElement)rootNode.AppendChild(response.CreateElement("EventList"));

            // A null result still gives a well-formed empty <Response><EventList /></Response>.
            if (qEvents == null)
            {
                response.Save(Response.Output);
                return;
            }
            foreach (QueuedEvent e in qEvents)
            {
                XmlElement nEvent = (XmlElement)response.CreateElement("Event");
                e.Save(nEvent);
                nodeEventList.AppendChild(nEvent);
            }

            response.Save(Response.Output);
        }

        /// <summary>
        /// Page_Load is attached here rather than by name, and before base.OnInit, so the handler
        /// is in place when Load is raised.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(Page_Load);
        }
    }
}
