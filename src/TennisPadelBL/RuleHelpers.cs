/*
 * Tennis point steps: 0 and 15 go up by 15 and any other value by 10, giving 0→15→30→40.
 */
namespace TennisPadelBL
{
    public class RuleHelpers
    {
        public static int IncrementPoint(int pointsBefore)
        {
            if (pointsBefore == 0 || pointsBefore == 15)
            {
                return pointsBefore + 15;
            }
            else
            {
                return pointsBefore + 10;
            }
        }
    }

}
