using System;

namespace LocalServer
{
    /// <summary>
    /// Starts the replacement of the program's server: dotnet run --project stubs/server/Server.csproj [-- PORT]
    /// (8086 by default, the default of the program's ServerUrl setting). Ctrl+C stops it.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8086;
            using (var server = new ApiServer(port))
            {
                server.Start();
                Console.WriteLine("Listening on http://127.0.0.1:" + port + "/ (Ctrl+C stops)");
                server.WaitForShutdown();
            }
        }
    }
}
