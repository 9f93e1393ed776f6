/*
 * Builds display rows from score records. Each row shows the winning side's names joined with a
 * translated "and", six score values after the point, and the point time as local HH:mm:ss.
 * ConvertAndSort orders the records oldest first.
 */
using System.Globalization;
using TennisPadelApi.Structures.Response;
using TennisPadel_ClientServerShared;

namespace TennisPadelBL.Model
{
    public class ScoreModel
    {
        private readonly CultureInfo cultureInfo;

        private readonly Score? ScoreTable;
        public string Winners { get; set; } = "";
        /// <summary>
        /// Filled from the space-separated after-point string: tokens 0 to 2 go to side 1 and
        /// tokens 4 to 6 to side 2, with token 3 skipped. For example, "15 2 1 x 30 3 0" gives 15,
        /// 2, 1, 30, 3, 0.
        /// </summary>
        public List<string> ScoreArray { get; set; }

        /// <summary>
        /// With fewer than seven tokens, or no record, the list is shorter and these getters throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string Points1 => ScoreArray[0];
        public string Games1 => ScoreArray[1];
        public string Sets1 => ScoreArray[2];

        public string Points2 => ScoreArray[3];
        public string Games2 => ScoreArray[4];
        public string Sets2 => ScoreArray[5];

        /// <summary>
        /// ToLocalTime converts the stored offset to the device's time zone before formatting.
        /// </summary>
        public string TimeString => ScoreTable.PointTime.ToLocalTime().ToString("HH:mm:ss", cultureInfo);

        private ScoreModel(Score? scoreTable, string translationAnd, CultureInfo? cultureInfo = null)
        {
            ScoreTable = scoreTable;
            this.cultureInfo = cultureInfo ?? CultureInfo.CurrentCulture;
            var printArray = scoreTable?.PointsGamesSetsP1P2AfterPoint?.Split(' ');

            ScoreArray = new List<string>(6);
            if (printArray != null)
            {
                ScoreArray.AddRange(printArray.Take(3));
                ScoreArray.AddRange(printArray.Skip(4).Take(3));
            }


            
            if (scoreTable != null)
            {
                // Point and Point2 form the side whose names fill Winners; without a record,
                // Winners stays empty.
                Team winnerTeam = new(scoreTable.Point, scoreTable.Point2);
                Winners = winnerTeam.GetNameString(" " + translationAnd + " " );
            }
        }

        public static ScoreModel Convert(Score scoreTable, string translationAnd, CultureInfo? cultureInfo = null)
            => new ScoreModel(scoreTable, translationAnd, cultureInfo);

        public static List<ScoreModel> ConvertAndSort(IEnumerable<Score>? scoreTables, string translationAnd, CultureInfo? cultureInfo = null)
        {
            List<ScoreModel> allMatches = new List<ScoreModel>();
            foreach (Score scoreTable in scoreTables.OrderBy(m => m.PointTime))
            {
                allMatches.Add(Convert(scoreTable, translationAnd, cultureInfo));
            }

            return allMatches;
        }
    }
}
