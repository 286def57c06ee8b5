/*
 * Describes one zoom level by its name and time span, plus a precomputed half and tenth of that
 * span. RoundTime snaps a time to a grid that matches the level.
 */
using System;
using HistoryExplorer.Client.Logic;

namespace HistoryExplorer.Client.Model
{
    public class ZoomInfo
    {
        public TimeSpan timeSpan;
        public TimeSpan timeSpanHalf;
        public TimeSpan timeSpanFraction;
        public ZoomLevel zoomLevel;
        public string name;

        public ZoomInfo(ZoomLevel zoomLevel_, string name_, TimeSpan timeSpan_)
        {
            name = name_;
            timeSpan = timeSpan_;
            // Both values use integer tick division, so a one-day span gives 12 hours and 2.4
            // hours.
            timeSpanHalf = new TimeSpan(timeSpan.Ticks / 2);
            timeSpanFraction = new TimeSpan(timeSpan.Ticks / 10);
            zoomLevel = zoomLevel_;
        }

        public DateTime RoundTime(DateTime time)
        {
            // Each level first adds half of its rounding unit, for example 30 seconds before
            // RoundToMinute. A level that matches no branch returns the time unchanged.
            if (zoomLevel == ZoomLevel.Day)
                time = Utils.RoundToMinute(time.AddSeconds(30));
            if (zoomLevel == ZoomLevel.Week)
                time = Utils.RoundTo10Minute(time.AddMinutes(5));
            if (zoomLevel == ZoomLevel.Month)
                time = Utils.RoundToHour(time.AddMinutes(30));
            if (zoomLevel == ZoomLevel.ThreeMonth)
                time = Utils.RoundToHour(time.AddMinutes(30));
            if (zoomLevel == ZoomLevel.Year)
                time = Utils.RoundToDay(time.AddHours(12));
            if (zoomLevel == ZoomLevel.FourYear)
                time = Utils.RoundToDay(time.AddHours(12));
            if (zoomLevel == ZoomLevel.TenYear)
                time = Utils.RoundToDay(time.AddHours(12));

            return time;
        }

        public override string ToString()
        {
            return name;
        }

    }
}
