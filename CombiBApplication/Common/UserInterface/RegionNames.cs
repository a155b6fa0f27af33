/*
 * Names the two regions that views are added to and activated in.
 */
namespace Common.UserInterface
{
    public static class RegionNames
    {
        public const string MainRegion = "MainRegion";
        public const string MessageRegion = "MessageRegion";
    }
}
