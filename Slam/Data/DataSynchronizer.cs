namespace Slam.Data
{
    /// <summary>
    /// The default IDataSynchronizer registered in the component factory.
    /// </summary>
    public class DataSynchronizer : IDataSynchronizer
    {
    }
}
