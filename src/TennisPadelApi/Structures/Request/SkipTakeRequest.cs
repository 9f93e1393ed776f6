/*
 * Paging request with optional skip and take counts; either may be null.
 */
namespace TennisPadelApi.Structures.Request
{
    public class SkipTakeRequest
    {
        public int? Skip { get; set; }

        public int? Take { get; set; }
    }
}
