/*
 * A single feature flag telling callers whether PLGS rollback is enabled.
 */
namespace SyreVik
{
    public interface IFeatureSwitches
    {
        bool PlgsRollbackEnabled { get; }
    }
}
