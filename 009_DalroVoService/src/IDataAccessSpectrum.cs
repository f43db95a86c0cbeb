namespace DalroVoService
{
    public interface IDataAccessSpectrum
    {
        IDriftTimeData DriftTimeData { get; }

        double RetentionTimeInMinutes { get; }

        bool IsProfiled { get; }

        float PrecursorMz { get; }

        short TransportRf { get; }
    }
}
