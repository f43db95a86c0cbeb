// Stand-in for the vendor's raw-data SDK exception MassLynxException (library MassLynxRawSDK):
// carries the SDK's error code; 50 means the data holds no scan flags.
using System;

namespace MassLynxRawSDK
{
    public class MassLynxException : Exception
    {
        public const int ScanFlagsNotSupported = 50;
        public const int ReadFailed = 1;

        public int code;

        public MassLynxException(int code, string message)
            : base(message)
        {
            this.code = code;
        }
    }
}
