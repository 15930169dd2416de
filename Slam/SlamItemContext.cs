using System;

namespace Slam
{
    /// <summary>
    /// State of the item activity running on the current thread.
    /// </summary>
    public static class SlamItemContext
    {
        [ThreadStatic]
        private static bool? _commitActivity;

        /// <summary>
        /// Whether the current activity's data writes are committed (true until set) or rolled back.
        /// </summary>
        public static bool CommitActivity
        {
            get { return _commitActivity ?? true; }
            set { _commitActivity = value; }
        }

        /// <summary>
        /// Sets the context back to its start, at the end of an outermost receiver.
        /// </summary>
        public static void ResetContext()
        {
            _commitActivity = null;
        }
    }
}
