/*
 * A name paired with a selection flag that starts false; changing IsSelected notifies nobody.
 */
namespace TennisPadelBL.Model
{
    public class PlayerSelectModel
    {
        public PlayerSelectModel(string name)
        {
            Name = name;
            IsSelected = false;
        }

        public string Name { get; set; }

        public bool IsSelected { get; set; }
    }
}
