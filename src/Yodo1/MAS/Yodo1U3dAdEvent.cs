/*
 * Ad event codes: -1 for an error, 100x values for load and show steps, and 2001 for a reward.
 */
namespace Yodo1.MAS
{
    public enum Yodo1U3dAdEvent
    {
        AdError = -1,
        AdOpened = 1001,
        AdClosed = 1002,
        AdLoaded = 1003,
        AdLoadFail = 1004,
        AdOpenFail = 1005,
        AdReward = 2001
    }
}
