/*
 * Ordered log levels; UtilLog drops messages ranked after its configured level.
 */
namespace GaldeTo.Lang
{
    public enum LogLevel
    {
        Off,
        Error,
        Admin,
        Warn,
        Info,
        Debug,
        Trace
    }
}
