using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace BelvaTro.Server
{
    /// <summary>
    /// The tills' sessions: each session's SOAID and its own properties (the open update streams).
    /// The caller declares the session of the call it serves with SetIncomingSession before it
    /// calls the managers.
    /// </summary>
    public class SessionManager
    {
        private static readonly SessionManager instance = new SessionManager();
        private static readonly AsyncLocal<string> incomingSessionID = new AsyncLocal<string>();

        private readonly ConcurrentDictionary<string, Dictionary<string, object>> properties = new ConcurrentDictionary<string, Dictionary<string, object>>();
        private readonly ConcurrentDictionary<string, int> soaIDs = new ConcurrentDictionary<string, int>();

        public static SessionManager GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// The session of the call being served, as the caller declared it.
        /// </summary>
        public static string GetIncomingSessionID()
        {
            return incomingSessionID.Value;
        }

        /// <summary>
        /// Records the session's SOAID and makes it the incoming session of the current call flow.
        /// </summary>
        public void SetIncomingSession(string sessionID, int SOAID)
        {
            soaIDs[sessionID] = SOAID;
            incomingSessionID.Value = sessionID;
        }

        /// <summary>
        /// The session's own properties, made on first use.
        /// </summary>
        public Dictionary<string, object> GetProperties(string sessionID)
        {
            return properties.GetOrAdd(sessionID, id => new Dictionary<string, object>());
        }

        public int GetSOAID(string sessionID)
        {
            return soaIDs[sessionID];
        }
    }
}
