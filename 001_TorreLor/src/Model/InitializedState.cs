/*
 * Initialization progress: None 0, Started 1, Completed 2, rising as it advances.
 */
namespace TorreLor.Model
{
    public enum InitializedState
    {
        None = 0,
        Started = 1,
        Completed = 2
    }
}
