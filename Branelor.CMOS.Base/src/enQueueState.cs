/*
 * Queue lifecycle events that ToolQueueBase reports through EvtQueueState.
 */
namespace Branelor.CMOS.Base
{
    public enum enQueueState
    {
        DataQueueStarted,
        DataQueueFinished,
        DataQueueCleared
    }
}
