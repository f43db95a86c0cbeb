// Stand-in for the vendor's Data Access Server COM class DACExperimentInfo (library DACSERVERLib):
// the experiment text is the content of the raw folder's _experiment.txt, null when there is none.
using System.IO;

namespace DACSERVERLib
{
    public class DACExperimentInfo
    {
        public string ExperimentText { get; private set; }

        public int GetExperimentInfo(string rawFolder)
        {
            var path = Path.Combine(rawFolder, "_experiment.txt");
            ExperimentText = File.Exists(path) ? File.ReadAllText(path) : null;
            return 0;
        }
    }
}
