/*
 * Holds the match state as it was before one point, so Rules can list points in History and
 * restore that state on undo.
 */
using TennisPadel_ClientServerShared;
using System.Collections.Generic;

namespace TennisPadelBL
{
    public class ScoreHistory
    {
        /// <summary>
        /// Empty snapshot with empty dictionaries and an empty id.
        /// </summary>
        public ScoreHistory()
        {
            PlayerScores = new Dictionary<Players, PlayerScore>();
            Id = "";
            PlayerServerIds = new Dictionary<Players, short>();
        }

        /// <summary>
        /// Copies both passed dictionaries into new ones, creating new PlayerScore objects from the
        /// live ones instead of keeping the live references, because Rules keeps changing its live
        /// score after the snapshot is taken.
        /// </summary>
        public ScoreHistory(string id, Players winningPlayer, Players server, Dictionary<Players, short> playerServerIds,
            bool playersAreOnStartSides, Dictionary<Players, PlayerScore> playerScores, bool tieBreak, Players tieBreakFirstServer)
        {
            Id = id;
            WinningPlayer = winningPlayer;
            Server = server;
            PlayersAreOnStartSides = playersAreOnStartSides;
            PlayerScores = new Dictionary<Players, PlayerScore>();
            foreach (var score in playerScores)
            {
                PlayerScores.Add(score.Key, new PlayerScore(score.Value));
            }

            PlayerServerIds = new Dictionary<Players, short>();
            foreach (var score in playerServerIds)
            {
                PlayerServerIds.Add(score.Key, score.Value);
            }

            TieBreak = tieBreak;
            TieBreakFirstServer = tieBreakFirstServer;
        }

        /// <summary>
        /// Side that won the point; Server below is the side that served it.
        /// </summary>
        public Players WinningPlayer { get; set; }
        public Players Server { get; set; }
        public Dictionary<Players, short> PlayerServerIds { get; set; }
        public bool PlayersAreOnStartSides { get; set; }
        public Dictionary<Players, PlayerScore> PlayerScores { get; set; }
        public bool TieBreak { get; set; }
        public Players TieBreakFirstServer { get; set; }
        /// <summary>
        /// Point id, used by Rules.Undo to remove the stored point.
        /// </summary>
        public string Id { get; set; }
    }
}
