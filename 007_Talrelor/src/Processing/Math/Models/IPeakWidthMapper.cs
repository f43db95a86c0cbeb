/*
 * Maps one double to another, either from an absolute index or from a plain value.
 */
using System;

namespace Talrelor.Processing.Math.Models
{
    public interface IPeakWidthMapper
    {
        double GetFWHMIndices(double absoluteIndex);
        double GetFWHM(double value);
    }
}
