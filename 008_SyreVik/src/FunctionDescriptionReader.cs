namespace SyreVik
{
    /// <summary>
    /// Class that is used to extract properties from the func002.dat's FunctionDescription structure.
    /// </summary>
    public class FunctionDescriptionReader
    {
        private readonly byte[] funcNsDotInf;
        private const int functionSize = 416;

        public FunctionDescriptionReader(byte[] funcNsDotInf)
        {
            this.funcNsDotInf = funcNsDotInf;
        }

        /// <summary>
        /// Indicates whether given function is a LockMass function
        /// </summary>
        /// <param name="functionNumber">The function number</param>
        /// <returns>True if given function is LockMass, false otherwise</returns>
        public bool IsLockMassFunction(int functionNumber)
        {
            // Bit 0x80 of byte 1 in the function's record marks a lock mass function.
            return (GetFunctionEntry(functionNumber, 1) & 0x80) != 0;
        }

        /// <summary>
        /// Function numbers are 1-based and each record is 416 bytes, so function 3, byte 1 reads
        /// index 2 * 416 + 1 = 833. No bounds check is made, so a number past the data throws.
        /// </summary>
        private byte GetFunctionEntry(int functionNumber, int byteIndex)
        {
            return funcNsDotInf[((functionNumber - 1) * functionSize) + byteIndex];
        }
    }
}
