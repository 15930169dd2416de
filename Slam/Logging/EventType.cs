/*
 * The kinds of item change that WriteEvent records; each name is stored as text.
 */
namespace Slam.Logging
{
    public enum EventType
    {
        Create,
        Delete,
        Update
    }
}
