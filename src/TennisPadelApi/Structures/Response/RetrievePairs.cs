/*
 * Pair record from the API holding a player id, a pair name and an app id; the strings default to
 * empty.
 */
namespace TennisPadelApi.Structures.Response;

public class RetrievePairs
{
    public string PlayerId { get; set; } = "";
    public string PairName { get; set; } = "";
    public string AppId { get; set; } = "";
}
