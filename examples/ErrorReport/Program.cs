using System;
using MekmError;
using MekmGlobals;

namespace Examples
{
    /// <summary>
    /// ErrorReport.exe [message]: reports a caught TimeoutException with that message to the
    /// incident service of the global settings (AutoSendErrorApi), then looks the report up again
    /// by its hash.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            // The arguments are joined with spaces, so a message of several words needs no quotes.
            string message = args.Length > 0 ? string.Join(" ", args) : "Keine Antwort vom Server";
            Console.WriteLine("Incident service: " + MekmGlobalSettings.GlobalSettings.AutoSendErrorApi);
            // Failures inside ReportError or GetError end up here and are printed, instead of
            // ending the program unhandled.
            try
            {
                try
                {
                    // The exception is thrown, not only created, so it carries a stack trace; one
                    // that is never thrown has none.
                    throw new TimeoutException(message);
                }
                catch (Exception ex)
                {
                    string[] result = MekmErrorApi.ReportError(ex, 1, ApiErrorTypes.Error, "ErrorReport", SourceCompanyTypes.unknown);
                    // null means nothing was sent.
                    if (result == null)
                    {
                        Console.WriteLine("Not sent: AutoSendError is " + MekmErrorApi.GetApiEnabled());
                        return;
                    }
                    Console.WriteLine("Hash: " + result[0]);
                    Console.WriteLine("Issue: " + result[3]);
                    Console.WriteLine("Solution (de): " + result[1]);
                    Console.WriteLine("Solution (en): " + result[2]);

                    string[] found = MekmErrorApi.GetError(null, result[0]);
                    Console.WriteLine("Looked up: " + string.Join(" | ", found));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.GetType().Name + ": " + ex.Message);
            }
        }
    }
}
