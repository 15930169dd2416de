namespace Slam.Activation
{
    /// <summary>
    /// The default IActivator registered in the component factory.
    /// </summary>
    public class Activator : IActivator
    {
    }
}
