/*
 * Formats an exception into a multi-line text report, one labelled template line per value. The
 * values are the OS version, the invariant-culture local time, application and culture values, and
 * the exception's type, message, Data, inner exception, source, target method and stack trace.
 */
namespace gartaVia.Util
{
    using System;
    using System.Globalization;

    public static class ExceptionUtils
    {
        private const string ExceptionMessageTemplate = "Operation System Version-> {0} ***** \n" +
            "CurrentTime -> {1} ***** \n" +
            "Locale -> {2} ***** \n" +
            "Device Location -> {3} ***** \n" +
            "Version -> {4} ***** \n" +
            "Exception Type -> {5} ***** \n" +
            "Exception Message -> {6} ***** \n" +
            "Exception Data -> {7} ***** \n" +
            " -> {8} ***** \n" +
            " -> {9} ***** \n" +
            " -> {10} ***** \n" +
            " -> {11} ***** \n";

        public static string BuildExceptionMessage(Exception ex)
        {
            // Arguments fill the placeholders strictly by position, so adding or reordering a
            // value means changing both the template and this list.
            return string.Format(ExceptionMessageTemplate, Environment.OSVersion.Version,
                DateTime.Now.ToString(CultureInfo.InvariantCulture), App.Ci, CultureInfo.CurrentCulture,
                System.Windows.Application.ResourceAssembly.GetName().Version, ex.GetType(),
                ex.Message, ex.Data, ex.InnerException, ex.Source, ex.TargetSite, ex.StackTrace);
        }
    }
}
