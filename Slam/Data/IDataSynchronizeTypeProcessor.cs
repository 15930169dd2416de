namespace Slam.Data
{
    /// <summary>
    /// Processes one configured type during a synchronization; registered in the component factory
    /// for that service.
    /// </summary>
    public interface IDataSynchronizeTypeProcessor
    {
    }
}
