/*
 * Kinds of change that a recorded file event can describe.
 */
namespace HistoryExplorer.Client.Model {
    public enum EventType { Created, Updated, Deleted, Undeleted, Moved, Renamed }
}
