/*
 * Request body for a new match. On top of MatchBase it carries the type, the first player of each
 * side, the start time, the rule flags and the side-change rule; strings default to empty.
 */
namespace TennisPadelApi.Structures.Request
{
    // DTO for RetrieveMatch
    public class CreateMatch : MatchBase
    {
        public string MatchType { get; set; } = "";
        public string Player1_1 { get; set; } = "";
        public string Player2_1 { get; set; } = "";
        public DateTimeOffset StartTime { get; set; }
        public bool WinDirectlyOn50 { get; set; }
        public bool Sets { get; set; }
        public bool TieBreak { get; set; }
        public string SideChangeRule { get; set; } = "";
    }
}
