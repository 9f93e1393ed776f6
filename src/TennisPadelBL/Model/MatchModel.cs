/*
 * Wraps one match record, which may be null, and exposes its values as display text. This covers a
 * culture-formatted start time, the match type, both sides' player names with translated
 * separators, and translated yes or no for each rule flag. Translation and time-zone conversion
 * come in as delegates, so the model itself calls no platform code. Expanded is UI state that
 * raises ChangeExpanded only when its value really changes. ConvertAndSort builds models newest
 * first.
 */
using System.Globalization;
using TennisPadelApi.Structures.Response;
using TennisPadel_ClientServerShared;

namespace TennisPadelBL.Model;

public class MatchModel
{
    private readonly RetrieveMatch? matchTable;
    private readonly CultureInfo CultureInfo;
    private readonly Func<string, string> GetTranslation;
    private readonly Func<DateTimeOffset, DateTimeOffset> GetLocalTime;

    public MatchModel(RetrieveMatch? matchTable, CultureInfo cultureInfo, Func<string, string> getTranslation, Func<DateTimeOffset, DateTimeOffset> getLocalTime)
    {
        this.matchTable = matchTable;
        CultureInfo = cultureInfo;
        GetTranslation = getTranslation;
        GetLocalTime = getLocalTime;
    }

    public RetrieveMatch? MatchTable => matchTable;

    /// <summary>
    /// With no match, the current time is shown. With a match but no start time, GetValueOrDefault
    /// yields the default DateTimeOffset, not now. "G" formats as the culture's short date plus
    /// long time.
    /// </summary>
    public string MatchDate
        => GetLocalTime(matchTable?.StartTime.GetValueOrDefault() ?? DateTimeOffset.Now).ToString("G", CultureInfo) ?? "";

    public string MatchType
    {
        get
        {
            int countPlayer = 0;

            if (!string.IsNullOrWhiteSpace(matchTable?.Player1_1))
            { countPlayer++; }

            if (!string.IsNullOrWhiteSpace(matchTable?.Player2_1))
            { countPlayer++; }

            if (!string.IsNullOrWhiteSpace(matchTable?.Player1_2))
            { countPlayer++; }

            if (!string.IsNullOrWhiteSpace(matchTable?.Player2_2))
            { countPlayer++; }

            // The counted fallback is used only when matchTable is null. In that case every check
            // above fails, so the text reads " 0 " plus the postfix. A present match returns its
            // MatchType, even when that is empty.
            return matchTable?.MatchType ?? $" {countPlayer} {GetTranslation("TPMatchModel_PlayerCountPostfix")}" ?? "";
        }
    }

    public string Players
    {
        get
        {
            if (matchTable is not null)
            {
                return GetPlayerNamesString(matchTable, " " + GetTranslation("TP_And") + " ", " " + GetTranslation("TPMatchModel_Against") + " ");
            }

            return string.Empty;
        }
    }

    private bool expanded;
    public Action ChangeExpanded;
    public bool Expanded
    {
        get => expanded;
        set
        {
            if (expanded != value)
            {
                expanded = value;
                ChangeExpanded?.Invoke();
            }
        }
    }

    public string Sets
    {
        get
        {
            if (matchTable is null)
            {
                return "";
            }

            return GetTranslation(matchTable.Sets ? "TP_Yes" : "TP_No");
        }
    }

    public string Tiebreak
    {
        get
        {
            if (matchTable is null)
            {
                return "";
            }

            return GetTranslation(matchTable.TieBreak ? "TP_Yes" : "TP_No");
        }
    }

    public string WinDirectlyOn50
    {
        get
        {
            if (matchTable is null)
            {
                return "";
            }

            return GetTranslation(matchTable.WinDirectlyOn50 ? "TP_Yes" : "TP_No");
        }
    }

    /// <summary>
    /// Side 1 is Player1_1 with Player1_2, and side 2 is Player2_1 with Player2_2; the team
    /// separator goes between the two name strings.
    /// </summary>
    public static string GetPlayerNamesString(RetrieveMatch matchTable, string playerSeparator, string teamSeparator)
    {
        Team team1 = new(matchTable.Player1_1, matchTable.Player1_2);
        Team team2 = new(matchTable.Player2_1, matchTable.Player2_2);

        return team1.GetNameString(playerSeparator) + teamSeparator + team2.GetNameString(playerSeparator);
    }

    /// <summary>
    /// The culture falls back to CurrentUICulture when none is given.
    /// </summary>
    public static MatchModel Convert(RetrieveMatch matchTable, Func<string, string> getTranslation, Func<DateTimeOffset, DateTimeOffset> getLocalTime, CultureInfo? cultureInfo = null)
        => new MatchModel(matchTable, cultureInfo ?? CultureInfo.CurrentUICulture, getTranslation, getLocalTime);

    public static List<MatchModel> ConvertAndSort(IEnumerable<RetrieveMatch>? matchTables, Func<string, string> getTranslation, Func<DateTimeOffset, DateTimeOffset> getLocalTime, CultureInfo? cultureInfo = null)
    {
        List<MatchModel> allMatches = new();
        // Sorted descending by StartTime. Matches without a start time sort after all dated ones,
        // and equal times keep their input order.
        foreach (RetrieveMatch matchTable in matchTables.OrderByDescending(m => m.StartTime))
        {
            allMatches.Add(Convert(matchTable, getTranslation, getLocalTime, cultureInfo));
        }

        return allMatches;
    }
}
