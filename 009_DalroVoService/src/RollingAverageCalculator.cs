/*
 * Keeps the last period samples in a ring buffer and averages those held.
 */
using System;
using System.Linq;

namespace DalroVoService
{
    public class RollingAverageCalculator
    {
        private readonly int period;
        private readonly double[] buffer;
        private int count;
        private int currentIndex;

        public RollingAverageCalculator(int period) {
            this.period = period;
            buffer = new double[period];
        }

        public void AddSample(double sample) {
            buffer[currentIndex] = sample;
            // count caps at period and writes start at slot 0, so Take(count) covers only filled
            // slots. With period 6 after 8 samples, the slots hold samples 7, 8 and 3 to 6.
            // Average throws InvalidOperationException before any sample is added.
            count = Math.Min(period, count + 1);
            currentIndex = (currentIndex+1) % period;
        }

        public double Average {
            get { return buffer.Take(count).Average(); }
        }
    }
}
