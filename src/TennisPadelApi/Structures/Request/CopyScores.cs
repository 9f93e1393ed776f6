/*
 * Request body with an optional source player id and the source and target match ids.
 */
namespace TennisPadelApi.Structures.Request
{
    public class CopyScores
    {
        public string? SourcePlayerId { get; set; }
        public string SourceMatchId { get; set; } = "";
        public string TargetMatchId { get; set; } = "";
    }
}
