/*
 * Defines four named acquisition kinds; an unassigned value defaults to Ims.
 */
namespace SyreVik
{
    public enum AcquisitionType
    {
        Ims,
        Sonar,
        MassLynxOnly,
        NewMode
    }
}
