using System.Collections.Generic;

namespace Beldevo.Brabetra.Preview
{
    /// <summary>The folders of the previews the server makes, one folder per job (and node).</summary>
    public static class PreviewConfig
    {
        /// <summary>The previews' folder as the web service reaches it.</summary>
        public static readonly string DEFAULT_DIR = ElecrocSvc.Instance.ServerSetup + @"\Preview";
        /// <summary>The previews' folder on the server's own machine.</summary>
        public static readonly string DEFAULT_LocalDir = ElecrocSvc.Instance.ServerSetup + @"\Preview";
    }

    /// <summary>A TIFF preview session of a job's ticket (opened through NewSession).</summary>
    public class TiffPreviewSession
    {
        private static readonly Dictionary<int, TiffPreviewSession> _sessions = new Dictionary<int, TiffPreviewSession>();

        public TiffPreviewSession(int sessionID)
        {
            SessionID = sessionID;
            lock (_sessions)
                _sessions[sessionID] = this;
        }

        public int SessionID { get; private set; }

        internal static TiffPreviewSession Find(int sessionID)
        {
            TiffPreviewSession session;
            lock (_sessions)
                return _sessions.TryGetValue(sessionID, out session) ? session : null;
        }
    }

    /// <summary>Finds an open preview session by its ID (null when there is none).</summary>
    public class FindTiffPreviewSessionService : IServiceTask
    {
        private readonly int _sessionID;

        public FindTiffPreviewSessionService(int sessionID)
        {
            _sessionID = sessionID;
        }

        public object Process()
        {
            return TiffPreviewSession.Find(_sessionID);
        }
    }
}
