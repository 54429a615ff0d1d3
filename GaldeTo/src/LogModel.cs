/*
 * Wraps one log text, storing null as an empty string.
 */
using System.Runtime.CompilerServices;

namespace GaldeTo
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
