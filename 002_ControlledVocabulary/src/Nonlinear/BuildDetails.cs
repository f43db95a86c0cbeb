/*
 * Holds build metadata as fixed strings: the source changeset, build path, build machine and build
 * time. The time is kept as text rather than as a parsed date.
 */
namespace Nonlinear
{
    internal static class BuildDetails
    {
        public static readonly string MercurialChangeset = "1a95f8d982ab47211a3a20e57fe56ba54db9bdb9";
        public static readonly string BuildPath = @"C:\BuildAgent\work\537d18cde751f7e8\ControlledVocabulary";
        public static readonly string BuildMachine = "buildhost.example";
        public static readonly string BuildTime = "04/12/2017 13:11:57";
    }
}
