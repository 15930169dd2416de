namespace Slam.Data
{
    /// <summary>
    /// The default, SQL Server IDataSynchronizeTypeProcessor registered in the component factory.
    /// </summary>
    public class SqlDataSynchronizeTypeProcessor : IDataSynchronizeTypeProcessor
    {
    }
}
