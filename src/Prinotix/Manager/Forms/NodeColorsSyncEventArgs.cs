using System;

namespace Prinotix.Manager.Forms
{
    /// <summary>The server database whose node colours go to the SQLite file that a copy has just made.</summary>
    public class NodeColorsSyncEventArgs : EventArgs
    {
        public NodeColorsSyncEventArgs(string host, string port, string user, string password, string schema, string sqlitePath)
        {
            Host = host;
            Port = port;
            User = user;
            Password = password;
            Schema = schema;
            SqlitePath = sqlitePath;
        }

        public string Host { get; }
        public string Port { get; }
        public string User { get; }
        public string Password { get; }
        public string Schema { get; }
        public string SqlitePath { get; }
    }
}
