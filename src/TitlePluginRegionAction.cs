/*
 * An immutable request to pause or stop playback at a given frame number, sorted and consumed by
 * the action manager.
 */
namespace BraleLin
{
    internal class TitlePluginRegionAction
    {
        public enum enumActionType { Pause, Stop }
        public int Frame { get; }
        public enumActionType ActionType { get; }

        public TitlePluginRegionAction(enumActionType actionType, int frame)
        {
            Frame = frame;
            ActionType = actionType;
        }
    }
}
