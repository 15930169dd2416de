namespace Slam.Activation
{
    /// <summary>
    /// Activates SLAM for a site; registered in the component factory for that service.
    /// </summary>
    public interface IActivator
    {
    }
}
