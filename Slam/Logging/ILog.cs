/*
 * Logging contract with an event path (type name plus change kind), a severity-tagged message path
 * and an exception path.
 */
using System;

namespace Slam.Logging
{
    public interface ILog
    {
        void BeginWriteEvent(EventType eventType, string typeName, string message);

        void EndWriteEvent();

        void WriteEvent(EventType eventType, string typeName, string message);

        void WriteException(Exception ex);

        void WriteMessage(MessageSeverity severity, string message);
    }
}
