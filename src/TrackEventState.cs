/*
 * Names the states of a track event; Waiting is its only member.
 */
namespace LaunchPad.Core
{
    public enum TrackEventState
    {
        Waiting
    }
}
