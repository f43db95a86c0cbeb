/*
 * Serves a raw folder's scans to the remote side with their drift-time bins kept separate, and
 * publishes the folder's collision cross section calibration when there is one. OpenReader decodes
 * the processing parameters from bytes and opens a TalrelorScanDataReader. It forwards the
 * reader's experience tracking messages and conversion details, then reads the calibration file.
 * Each later move forwards new conversion details, and post-processing requests go straight to the
 * open reader. OpenReader must run before any member that uses the reader, and CloseReader may be
 * called more than once.
 */
using System;
using System.Globalization;
using System.IO;
using Nonlinear.RawDataReader.Interfaces;
using SyreVik;
using DalroVoService.Properties;
using WcfRawDataReaderService;

namespace DalroVoService
{
    public class TalrelorRemoteDriftTimeReaderService : RemoteSideReaderService
    {
        TalrelorScanDataReader reader;
        readonly Func<IRawFolder, IDataAccessRun> create;

        public  TalrelorRemoteDriftTimeReaderService(Func<IRawFolder, IDataAccessRun> create)
        {
            this.create = create;
        }

        protected override void OpenReader(string fileName, byte[] parameters)
        {
            var folder = new DirectoryInfo(fileName);
            var settingParameters = new ProcessingParameters(parameters);
            reader = TalrelorScanDataReader.Open(folder, settingParameters, create);
            reader.ExperienceTrackingMessages.Subscribe(AddExperienceTrackingMessage);
            ConsumeConversionDetails(reader.ConversionDetails);
            ReadCcsCalibration(folder);
       }

        private void ReadCcsCalibration(DirectoryInfo folder)
        {
            var ccsCalibrationFile =  TalrelorRawControl.CrossSectionAreaCalibrationFile(folder);
            // If there is no calibration file, nothing is published and no message is added.
            if (!ccsCalibrationFile.Exists) return;

            try
            {
                using (var stream = ccsCalibrationFile.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var reader = new StreamReader(stream))
                {
                    var ccsCalibration = CollisionCrossSectionCalculator.ParseCalibrationFile(reader);
                    // The fitted values A, B and T0 are published under the keys multiplier,
                    // exponent and time_offset.
                    var ccsCalibrationParameterSet = new ConversionExtraParameters("TalrelorIonMobilityCrossSectionCalibration");
                    ccsCalibrationParameterSet.Add("multiplier", ccsCalibration.A);
                    ccsCalibrationParameterSet.Add("exponent", ccsCalibration.B);
                    ccsCalibrationParameterSet.Add("time_offset", ccsCalibration.T0);
                    AddExtraProcessingParameterSet(ccsCalibrationParameterSet);
                    AddInformationDetails(
                        new ConversionDetailsMessage(Resource.CrossSectionAreaCalibrationExists));
                }
            }
            catch (IOException e)
            {
                AddErrorDetails(new ConversionDetailsMessage(String.Format(CultureInfo.CurrentCulture, Resource.CollisionCrossSectionCalculatorFailureReason, e.Message)));
            }
            catch (UnauthorizedAccessException e)
            {
                AddErrorDetails(new ConversionDetailsMessage(String.Format(CultureInfo.CurrentCulture, Resource.CollisionCrossSectionCalculatorFailureReason, e.Message)));
            }
            catch (System.Security.SecurityException e)
            {
                AddErrorDetails(new ConversionDetailsMessage( String.Format(CultureInfo.CurrentCulture, Resource.CollisionCrossSectionCalculatorFailureReason, e.Message)));
            }
            catch (CrossSectionalAreaCalibrationFailedException e)
            {
                AddErrorDetails(new ConversionDetailsMessage( e.Message));
            }
        }

        protected override bool ReaderMoveNext()
        { 
            var result = reader.MoveNext();
            // Conversion details are drained after every move so that messages raised while
            // reading are forwarded as they appear.
            ConsumeConversionDetails(reader.ConversionDetails);
            return result;
        }

        protected override RemoteSideScanData ReaderCurrentScan
        {
            // Multi-bin data keeps each drift-time bin, unlike the single-bin data served by
            // TalrelorRemoteReaderService.
            get { return reader.CurrentMultiBinDataData(); }
        }

        protected override void CloseReader()
        {
            if (reader != null)
            {
                reader.Dispose();
                // Cleared so that a second close does nothing.
                reader = null;
            }
        }

        public override bool RequiresBackgroundProcessing
        {
            // Dereferences the reader, so it is valid only between OpenReader and CloseReader.
            get { return reader.RequiresBackgroundProcessing; }
        }

        public override RemoteSideProcessedMSScan PostProcessMS(float[] masses, float[] intensities, bool[] saturated, float[] lowerAreas, float[] higherAreas, TimeSpan retentionTime)
        {
            return reader.PostProcessMs(masses, intensities, saturated, lowerAreas, higherAreas, retentionTime);
        }

        public override RemoteSideProcessedMsmsScan PostProcessMsms(double[] masses, double[] intensities, TimeSpan retentionTime, int scanNumber, double precursorMz)
        {
            return reader.PostProcessMsms(masses, intensities, retentionTime, scanNumber, precursorMz);
        }
    }
}
