/*
 * Wraps one log string, storing an empty string when given null.
 */
namespace gartaVia.Util
{
    public class LogModel
    {
        public string Log;

        public LogModel(string log)
        {
            Log = log ?? string.Empty;
        }
    }
}
