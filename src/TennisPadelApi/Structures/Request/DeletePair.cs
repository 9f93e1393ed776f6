/*
 * Request body with a paired player id and an optional other app id.
 */
namespace TennisPadelApi.Structures.Request
{
    public class DeletePair
    {
        public string PairPlayerId { get; set; } = "";

        public string? OtherAppId { get; set; }
    }
}
