/*
 * Presents one ion-mobility spectrum. The m/z axis, retention time and drift-time bins come from a
 * calibrated drift-time reader, while precursor m/z and transport RF pass through from another
 * spectrum object. Bins are read on the first access to DriftTimeData and cached for the life of
 * the instance, and IsProfiled is always true.
 */
namespace DalroVoService
{
    using System.Collections.Generic;
    using System.Linq;
    using DtCorrectWrap;
    using Nonlinear.RawDataReader.Interfaces;
    using WcfRawDataReaderService;

    public class IonMobilityDataAccessSpectrum : IDataAccessSpectrum
    {
        readonly IDataAccessSpectrum dacServerSpectrum;
        readonly CalibratedDriftTimeReader driftTimeReader;
        readonly int spectrumIndex;

        /// <summary>
        /// Null until DriftTimeData is first read, then holds the bins read for this spectrum.
        /// </summary>
        DriftTimeDataFromIndexes driftTimeBins;

        public IonMobilityDataAccessSpectrum(
            CalibratedDriftTimeReader driftTimeReader,
            IDataAccessSpectrum dacServerSpectrum,
            int spectrumIndex)
        {
            this.dacServerSpectrum = dacServerSpectrum;
            this.driftTimeReader = driftTimeReader;
            this.spectrumIndex = spectrumIndex - 1; //using zero indexing rather than one indexing for this.
        }

        public float[] Masses
        {
            get { return driftTimeReader.CalibratedMzAxis; }
        }

        public IDriftTimeData DriftTimeData
        {
            get
            {
                // The assignment inside ?? fills the cache, so later reads return the same object
                // without touching the reader.
                return this.driftTimeBins = this.driftTimeBins ?? this.ReadDriftTimeBins();
            }
        }

        DriftTimeDataFromIndexes ReadDriftTimeBins()
        {
            return new DriftTimeDataFromIndexes(
                this.driftTimeReader.CalibratedMzAxis,
                this.ReadIndexedDriftTimeBins());
        }

        /// <summary>
        /// Makes one ReadSpectrum call per bin from 0 to DriftTimeBinCount-1. The sequence is lazy,
        /// but DriftTimeDataFromIndexes calls ToList, so every bin is read when the cache is
        /// filled.
        /// </summary>
        IEnumerable<IIndexedDriftTimeBin> ReadIndexedDriftTimeBins()
        {
            return Enumerable.Range(0, this.driftTimeReader.DriftTimeBinCount)
                      .Select(i => this.driftTimeReader.ReadSpectrum(this.spectrumIndex, i));
        }

        public double RetentionTimeInMinutes
        {
            get { return this.driftTimeReader.RetentionTimeInMinutes(this.spectrumIndex); }
        }

        public bool IsProfiled
        {
            get { return true; }
        }

        public float PrecursorMz
        {
            get { return this.dacServerSpectrum.PrecursorMz; }
        }

        public short TransportRf
        {
            get { return this.dacServerSpectrum.TransportRf; }
        }
    }
}
