/*
 * Holds what adding one point caused: game, set or match won, whether sides change, the server's
 * name and, if set, the next server.
 */
using System.Runtime.CompilerServices;
using TennisPadel_ClientServerShared;

namespace TennisPadelBL
{
    public class AddPointGameSetVars
    {
        public AddPointGameSetVars(string serverName)
        {
            ServerName = serverName;
        }

        public bool Game { get; set; } = false;
        public bool Set { get; set; } = false;
        public bool Match { get; set; } = false;
        public string ServerName { get; set; }
        public bool ChangeSides { get; set; } = false;
        public Players? ServerChangesTo { get; set; } = null;
    }
}
