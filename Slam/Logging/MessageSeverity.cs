/*
 * The declaration order sets the ranking Information < Warning < Error that the severity threshold
 * compares against.
 */
namespace Slam.Logging
{
    public enum MessageSeverity
    {
        Information,
        Warning,
        Error
    }
}
