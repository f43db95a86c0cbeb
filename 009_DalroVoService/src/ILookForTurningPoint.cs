namespace DalroVoService
{
    /// <summary>
    /// One state of the peak search along a trace: each point gives the state for the next.
    /// </summary>
    public interface ILookForTurningPoint
    {
        ILookForTurningPoint LookAtPoint(double mz, double intensity, double filteredIntensity, bool maskIntensity);

        void FinishSearch();
    }
}
