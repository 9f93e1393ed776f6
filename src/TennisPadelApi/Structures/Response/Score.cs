/*
 * API record of one point. Point and Point2 name the side that ScoreModel shows as winners, and
 * Against and Against2 name the other side. It also has optional game, set and match fields, plus
 * the tie-break, server and side state before and after the point.
 */
namespace TennisPadelApi.Structures.Response;

// DTO for object from API
public class Score
{
    public string PlayerId { get; set; } = "";
    public string ScoreId { get; set; } = "";
    public string MatchId { get; set; } = "";
    /// <summary>
    /// Keeps the time the object was created unless a value is assigned.
    /// </summary>
    public DateTimeOffset PointTime { get; set; } = DateTimeOffset.Now;
    public string Point { get; set; } = "";
    public string? Point2 { get; set; }
    public string? Game { get; set; }
    public string? Game2 { get; set; }
    public string? Set { get; set; }
    public string? Set2 { get; set; }
    public string? Match { get; set; }
    public string? Match2 { get; set; }
    public string Against { get; set; } = "";
    public string? Against2 { get; set; }
    public string PointsGamesSetsP1P2AfterPoint { get; set; } = "";
    public bool TieBreak { get; set; }
    public bool TieBreakAfterPoint { get; set; }
    public string Server { get; set; } = "";
    public string ServerAfterPoint { get; set; } = "";
    public bool PlayersAreOnStartingSide { get; set; }
    public bool PlayersAreOnStartingSideAfterPoint { get; set; }
}
