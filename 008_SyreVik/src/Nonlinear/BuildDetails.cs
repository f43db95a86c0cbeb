/*
 * Holds fixed strings describing the build that produced this assembly: a source-control
 * identifier, a build directory, a build machine name and a build time.
 */
namespace Nonlinear
{
    internal static class BuildDetails
    {
        public static readonly string Changeset = "70e2c1fee8ff4bac3ffe91a324456dc2f79ce744";
        public static readonly string BuildPath = "C:\\BuildAgent\\work\\29596b06ab427376\\SyreVik";
        public static readonly string BuildMachine = "BUILDHOST01";
        public static readonly string BuildTime = "05/20/2019 12:47:14";
    }
}
