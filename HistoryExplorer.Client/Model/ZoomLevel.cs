/*
 * Timeline zoom steps from finest to coarsest, in the same order ZoomInfos() builds them.
 */
namespace HistoryExplorer.Client.Model {
    public enum ZoomLevel { TenMinutes, Hour, SixHour, Day, Week, Month, ThreeMonth, Year, FourYear, TenYear }
}
