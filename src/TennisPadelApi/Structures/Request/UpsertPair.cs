/*
 * Request body with a paired player id, a pair name and an optional other app id.
 */
namespace TennisPadelApi.Structures.Request
{
    public class UpsertPair
    {
        public string PairPlayerId { get; set; } = "";

        public string PairName { get; set; } = "";

        public string? OtherAppId { get; set; }
    }
}
