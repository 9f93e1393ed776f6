/*
 * Fields shared by match requests: the match id and an optional second player for each side.
 */
namespace TennisPadelApi.Structures.Request
{
    // DTO for RetrieveMatch
    public class MatchBase
    {
        public string MatchId { get; set; } = "";
        public string? Player1_2 { get; set; }
        public string? Player2_2 { get; set; }
    }
}
