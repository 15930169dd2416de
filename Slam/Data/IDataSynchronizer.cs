namespace Slam.Data
{
    /// <summary>
    /// Synchronizes whole configured types with the database; registered in the component factory
    /// for that service.
    /// </summary>
    public interface IDataSynchronizer
    {
    }
}
