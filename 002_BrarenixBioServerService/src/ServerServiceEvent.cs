/*
 * Numbers server lifecycle events as a category base plus an offset: 0 for success and 1 for
 * failure. For example, Start_Failure is 200 + 1 = 201.
 */
namespace Brarenix.Bio.ServerService
{
    internal enum ServerServiceEventCategory : short
    {
        Initialization = 100,
        Start = 200,
        Stop = 300
    }

    /// <summary>
    /// The short-backed category values are cast to int, so each event is its category base plus
    /// its offset.
    /// </summary>
    internal enum ServerServiceEvent
    {
        Initialization_Success = (int)ServerServiceEventCategory.Initialization + 0,
        Initialization_Failure = (int)ServerServiceEventCategory.Initialization + 1,
        Start_Success = (int)ServerServiceEventCategory.Start + 0,
        Start_Failure = (int)ServerServiceEventCategory.Start + 1,
        Stop_Success = (int)ServerServiceEventCategory.Stop + 0,
        Stop_Failure = (int)ServerServiceEventCategory.Stop + 1
    }
}
