/*
 * Defines the Allendale vocabulary's terms as enum members: each integer value is the term's
 * accession number, and each CvName is the term text that ToCvName returns.
 */
using Nonlinear;

namespace ControlledVocabulary
{
    /// <summary>
    /// The last argument is the numeric format used by ToAccessionString, so SOFTWARE (1) formats
    /// as Allendale:0000001 and NUMBER_OF_PEAKS as Allendale:4000001.
    /// </summary>
    [Vocabulary("Allendale",
                "Allendale",
                "0.0.1",
                "http://vocabulary.example/cv/allendale-0.0.1.obo",
                "Allendale:0000000")]
    public enum AllendaleCv
    {
        [CvName("software")]
        SOFTWARE = 1,

        [CvName("software version")]
        SOFTWARE_VERSION = 2,

        [CvName("energy level")]
        ENERGY_LEVEL = 3,

        [CvName("number of peaks")]
        NUMBER_OF_PEAKS = 4000001,

        [CvName("mean of peak counts")]
        MEAN_OF_PEAK_COUNTS = 4000002,

        [CvName("standard deviation of peak counts")]
        STANDARD_DEVIATION_OF_PEAK_COUNTS = 4000003,

        [CvName("minimum peak count")]
        MINIMUM_PEAK_COUNT = 4000004,

        [CvName("maximum peak count")]
        MAXIMUM_PEAK_COUNT = 4000005,

        [CvName("smoothing resolution")]
        SMOOTHING_RESOLUTION = 4000006
    }
}
