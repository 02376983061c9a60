using System;

namespace Ixtelin.Emily.Common
{
    public interface ILogger
    {
        void Debug(object message);
        void Debug(string format, params object[] args);
        void Error(Exception exception, string format, params object[] args);
    }
}
