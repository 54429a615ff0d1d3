/*
 * Formats an exception together with environment details into one multi-line report string, one
 * labelled line per value.
 */
using System;
using System.Globalization;

namespace GaldeTo
{
    public static class ExceptionUtils
    {
        private const string ExceptionMessageTemplate = "Operation System Version-> {0} ***** \nCurrentTime -> {1} ***** \nLocale -> {2} ***** \nDevice Location -> {3} ***** \nVersion -> {4} ***** \nException Type -> {5} ***** \nException Message -> {6} ***** \nException Data -> {7} ***** \n -> {8} ***** \n -> {9} ***** \n -> {10} ***** \n -> {11} ***** \n";
        public static string BuildExceptionMessage(Exception ex)
        {
            // Arguments fill placeholders 0 to 11 by position, so 8 to 11 (inner exception,
            // source, target site, stack trace) print unlabelled; null values render empty, but a
            // null ex throws when GetType is called.
            return string.Format(ExceptionMessageTemplate,
                Environment.OSVersion.Version,
                DateTime.Now.ToString(CultureInfo.InvariantCulture),
                GlobalSettings.Ci,
                CultureInfo.CurrentCulture,
                GlobalSettings.AppVersion,
                ex.GetType(),
                ex.Message,
                ex.Data,
                ex.InnerException,
                ex.Source,
                ex.TargetSite,
                ex.StackTrace 
                );
        }
    }
}
