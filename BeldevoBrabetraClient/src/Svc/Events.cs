using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Beldevo.Brabetra.JobSys
{
    /// <summary>An event of the server, kept in its queue under an ID that grows by one.</summary>
    public class QueuedEvent
    {
        public int ID;
        /// <summary>What happened: the name of the operation that posted the event.</summary>
        public string Type;
        public DateTime Time;
        public string[] Args;

        /// <summary>Writes the event into the element: ID, Type and Time, one Arg child per argument.</summary>
        public void Save(XmlElement e)
        {
            e.SetAttribute("ID", ID.ToString());
            e.SetAttribute("Type", Type);
            e.SetAttribute("Time", Time.ToString("s"));
            foreach (string arg in Args)
                e.AppendChild(e.OwnerDocument.CreateElement("Arg")).InnerText = arg;
        }
    }

    /// <summary>The server's queue of events, which the clients fetch from the last ID they saw.</summary>
    public static class EventQueue
    {
        private static readonly List<QueuedEvent> _events = new List<QueuedEvent>();

        public static void Post(string type, params string[] args)
        {
            lock (_events)
                _events.Add(new QueuedEvent { ID = _events.Count + 1, Type = type, Time = DateTime.Now, Args = args ?? new string[0] });
        }

        /// <summary>The events after the given ID, oldest first.</summary>
        public static QueuedEvent[] Fetch(int afterID)
        {
            lock (_events)
                return _events.Skip(Math.Max(0, afterID)).ToArray();
        }
    }
}
