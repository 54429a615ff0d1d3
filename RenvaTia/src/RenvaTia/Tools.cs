/*
 * Lets the host register the string-returning pointer kept as ToolsHandler.GetUUIDFun.
 */
namespace RenvaTia
{
    public class Tools
    {
        public static unsafe void GetUUIDFunCallback(delegate*<string> function)
        {
            ToolsHandler.GetUUIDFun = function;
        }
    }
}
