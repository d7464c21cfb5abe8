/*
 * Holds rate-box options, with the single review flag starting false.
 */
namespace PaperPlaneTools
{
    public class RateBoxSettings
    {
        public bool UseIOSReview { get; set; }

        public RateBoxSettings()
        {
            UseIOSReview = false;
        }
    }
}
