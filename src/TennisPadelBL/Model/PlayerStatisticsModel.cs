/*
 * Holds a player's counts of matches, sets, games and points. The counts can also be reached by
 * index, so code can loop over all four.
 */
namespace TennisPadelBL.Model
{
    public class PlayerStatisticsModel
    {
        public string Player { get; set; } = "";

        public int Matches { get; set; }

        public int Sets { get; set; }

        public int Games { get; set; }

        public int Points { get; set; }

        /// <summary>
        /// Index 0 is Matches, 1 is Sets, 2 is Games and 3 is Points. Both the getter and the
        /// setter throw ArgumentException for any other index, for example -1 or 4.
        /// </summary>
        public int this[int i]
        {
            get =>
                i switch
                {
                    0 => Matches,
                    1 => Sets,
                    2 => Games,
                    3 => Points,
                    _ => throw new ArgumentException("Value must be in range 0..3")
                };

            set
            {
                switch (i)
                {
                    case 0:
                        Matches = value;
                        break;
                    case 1:
                        Sets = value;
                        break;
                    case 2:
                        Games = value;
                        break;
                    case 3:
                        Points = value;
                        break;
                    default:
                        throw new ArgumentException("Value mus be in range 0..3");
                }
            }
        }
    }
}
