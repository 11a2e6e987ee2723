/*
 * The one shared UtLogHandler writes each entry as one line to standard error: local time to the
 * millisecond, the type in brackets such as [WARNING] or [ERROR], then the exception's message.
 * HandleMessage and HandleWarning are shorthands for the MESSAGE and WARNING types. The tests find
 * these brackets by capturing Console.Error.
 */
using System;

namespace UT.Diagnostics
{
    public enum LOG_TYPE
    {
        MESSAGE,
        WARNING,
        ERROR
    }

    public class UtException : Exception
    {
        public UtException(string aMessage)
            : base(aMessage)
        {
        }
    }

    public class UtLogHandler
    {
        private static readonly UtLogHandler m_Instance = new UtLogHandler();

        public static UtLogHandler Instance()
        {
            return m_Instance;
        }

        public void HandleMessage(string aMessage)
        {
            HandleLog(LOG_TYPE.MESSAGE, new UtException(aMessage));
        }

        public void HandleWarning(UtException aException)
        {
            HandleLog(LOG_TYPE.WARNING, aException);
        }

        public void HandleLog(LOG_TYPE aType, UtException aException)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, aType, aException.Message);
        }
    }
}
