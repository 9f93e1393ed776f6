/*
 * Describes one point to store: the named player or pair and the side they played against, the
 * score string after the point, and flags for a finished game or set. It also carries the
 * tie-break, server and side state before and after the point.
 */
namespace TennisPadelApi.Structures.Request
{
    /// <summary>
    /// Structure to write 1 point to match_score
    /// </summary>
    public class WriteScore
    {
        public string MatchId { get; set; } = "";
        public string PointId { get; set; } = "";
        public string Name { get; set; } = "";
        /// <summary>
        /// These are nullable but default to empty, so they are null only when a sender sets them
        /// to null.
        /// </summary>
        public string? Name2 { get; set; } = "";
        public string Against { get; set; } = "";
        public string? Against2 { get; set; } = "";
        public string PointsGamesSetsP1P2AfterPoint { get; set; } = "";
        public bool Game { get; set; }
        public bool Set { get; set; }
        public bool TieBreak { get; set; }
        public bool TieBreakAfterPoint { get; set; }
        public string Server { get; set; } = "";
        public string ServerAfterPoint { get; set; } = "";
        public bool PlayersAreOnStartingSide { get; set; }
        public bool PlayersAreOnStartingSideAfterPoint { get; set; }
    }
}
