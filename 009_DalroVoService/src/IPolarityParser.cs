/*
 * Declares one query returning the polarity of a function, given its number.
 */
using Nonlinear.RawDataReader.Interfaces;

namespace DalroVoService
{
    public interface IPolarityParser
    {
        Polarity FunctionPolarity(int functionNumber);
    }
}
