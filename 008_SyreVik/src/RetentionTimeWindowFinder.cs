/*
 * Centres a retention time window, in minutes, on the time returned by the supplied peak finder,
 * which is called again on every request.
 */
using System;

namespace SyreVik
{
    public class RetentionTimeWindowFinder : IRetentionTimeWindowFinder
    {
        private readonly Func<TimeSpan> ticPeakFinder;

        public RetentionTimeWindowFinder(Func<TimeSpan> ticPeakFinder)
        {
            this.ticPeakFinder = ticPeakFinder;
        }

        public RetentionTimeWindow FindWindow(double windowSizeInMinutes)
        {
            var midPoint = ticPeakFinder().TotalMinutes;
            var halfWindowSize = windowSizeInMinutes / 2;
            // A peak at 12.5 minutes with a 4-minute window gives a window from 10.5 to 14.5
            // minutes. The start can go below zero for an early peak.
            return new RetentionTimeWindow
            {
                Start = midPoint - halfWindowSize,
                End = midPoint + halfWindowSize
            };
        }
    }
}
