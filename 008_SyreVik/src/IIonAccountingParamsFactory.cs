/*
 * Converts apex threshold parameters into an ion accounting parameters object.
 */
namespace SyreVik
{
    public interface IIonAccountingParamsFactory
    {
        IIonAccountingParameters CreateIaParamsFromThresholdParams(ApexThresholdParameters parameters);
    }
}
