/*
 * Turns API pair records into selectable entries. Convert copies the name, player id and app id
 * from each record, in input order. It gives every entry the same SelectionChanged callback, which
 * Selected calls only when its value actually changes.
 */
using TennisPadelApi.Structures.Response;

namespace TennisPadelBL.Model
{
    public class PairedPlayer
    {
        public string Name { get; set; } = string.Empty;

        public string PlayerId { get; set; } = string.Empty;

        public string AppId { get; set; } = string.Empty;


        private bool selected;

        /// <summary>
        /// The private setter means only Convert can attach the callback; entries made with new
        /// have none.
        /// </summary>
        public Action? SelectionChanged { get; private set; }

        public bool Selected
        {
            get => selected;
            set
            {
                if (selected != value)
                {
                    selected = value;
                    SelectionChanged?.Invoke();
                }
            }
        }

        public static IEnumerable<PairedPlayer> Convert(IEnumerable<RetrievePairs> pairs, Action? SelectionChanged)
        {
            List<PairedPlayer> pairedPlayers = new List<PairedPlayer>();
            foreach (RetrievePairs pair in pairs)
            {
                PairedPlayer pairedPlayer = new PairedPlayer()
                {
                    Name = pair.PairName,
                    PlayerId = pair.PlayerId,
                    AppId = pair.AppId,
                    SelectionChanged = SelectionChanged
                };
                pairedPlayers.Add(pairedPlayer);

            }
            return pairedPlayers;
        }
    }
}
