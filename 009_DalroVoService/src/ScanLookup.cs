/*
 * Finds a function's spectra by retention time using a forward cursor over scan numbers 1 to
 * ScanCount. The cursor holds the current and next spectrum and advances as Spectra is enumerated,
 * so lookups with rising times resume where the last one stopped. A time earlier than the current
 * spectrum restarts from scan 1.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalroVoService
{
    public class ScanLookup : IFindScanByRetentionTime
    {
        private readonly IDataAccessFunction dataAccessFunction;
        private readonly int scanCount;

        private IDataAccessSpectrum currentSpectrum;
        private IDataAccessSpectrum nextSpectrum;
        private int nextSpectrumNumber;

        public ScanLookup (IDataAccessFunction dataAccessFunction)
        {
            this.dataAccessFunction = dataAccessFunction;
            scanCount = dataAccessFunction.ScanCount;

            MoveFirst();
        }

        public IDataAccessSpectrum ScanByRetentionTime(double retentionTimeInMinutes)
        {
            if (NeedToStartOver(retentionTimeInMinutes))
            {
                MoveFirst();
            }

            // The predicate ignores its argument and tests nextSpectrum, so the result is the last
            // spectrum whose successor lies after the time. For scans at 1.0, 1.5 and 2.0 min, a
            // lookup of 1.7 returns the 1.5 scan. FirstOrDefault stops without calling MoveNext,
            // so the cursor stays on the result.
            var firstSpectrumAfterTime = Spectra.FirstOrDefault(_ => nextSpectrum.RetentionTimeInMinutes > retentionTimeInMinutes);

            // Before the first scan, the first yielded item is the null current spectrum, and the
            // first scan comes back through nextSpectrum. Past the end, enumeration stops and the
            // last scan comes back through currentSpectrum.
            return firstSpectrumAfterTime ?? currentSpectrum ?? nextSpectrum;

        }

        private IEnumerable<IDataAccessSpectrum> Spectra
        {
            get
            {
                while (nextSpectrum != null)
                {
                    yield return currentSpectrum;
                    MoveNext();
                }
            }
        }

        private bool NeedToStartOver(double retentionTimeInMinutes)
        {
            // Right after MoveFirst the current spectrum is null, so no restart is triggered.
            return currentSpectrum != null && retentionTimeInMinutes < currentSpectrum.RetentionTimeInMinutes;
        }

        private void MoveFirst()
        {
            nextSpectrum = null;
            nextSpectrumNumber = 0;
            MoveNext();
        }

        private void MoveNext()
        {
            currentSpectrum = nextSpectrum;
            // The pre-increment numbers scans from 1. Going past scanCount sets nextSpectrum to
            // null, which ends Spectra.
            nextSpectrum = (++nextSpectrumNumber > scanCount) ? null : dataAccessFunction.Spectrum(nextSpectrumNumber);
        }
    }
}
