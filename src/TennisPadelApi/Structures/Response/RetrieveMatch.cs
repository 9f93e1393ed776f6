/*
 * Match record returned by the API, with ids, type, both sides' players, rule flags, owning app id
 * and optional start and end times.
 */
namespace TennisPadelApi.Structures.Response;

public class RetrieveMatch
{
    /// <summary>
    /// Sets every non-nullable string to empty, so none of them starts out null.
    /// </summary>
    public RetrieveMatch()
    {
        PlayerId = "";
        MatchId = "";
        Player1_1 = "";
        Player2_1 = "";
        MatchType = "";
        OwnerAppId = "";
        SideChangeRule = "";
    }

    public string PlayerId { get; set; }
    public string MatchId { get; set; }
    public string MatchType { get; set; }
    public string Player1_1 { get; set; }
    public string Player2_1 { get; set; }
    public string? Player1_2 { get; set; }
    public string? Player2_2 { get; set; }
    public bool WinDirectlyOn50 { get; set; }
    public bool Sets { get; set; }
    public bool TieBreak { get; set; }
    public string SideChangeRule { get; set; }
    public string OwnerAppId { get; set; }
    public DateTimeOffset? StartTime { get; set; }
    public DateTimeOffset? EndTime { get; set; }
}
