// Stand-in for the vendor's Data Access Server COM class DACFunctionInfo (library DACSERVERLib).
// Under Mono there is no COM, so it is a plain class; the function count comes from _FUNCTNS.INF
// (416 bytes a function), the type and scan count from _funcNNN.txt.
namespace DACSERVERLib
{
    public class DACFunctionInfo
    {
        public string FunctionType { get; private set; }

        public int NumScans { get; private set; }

        public int GetNumFunctions(string rawFolder)
        {
            return FunctionFile.FunctionCount(rawFolder);
        }

        public int GetFunctionInfo(string rawFolder, short function)
        {
            var file = FunctionFile.Open(rawFolder, function);
            FunctionType = file.FunctionType;
            NumScans = file.Scans.Count;
            return 0;
        }
    }
}
