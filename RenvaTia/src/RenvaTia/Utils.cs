/*
 * Registration points for toast, reminder and early-morning checks, repeat-count toasts and user
 * id lookups, each storing its function pointer in a static field of UtilsHandler and replacing
 * any earlier one. DetachDll is the one member that forwards a call instead of storing a pointer.
 */
using KotlinModels;

namespace RenvaTia
{
    public class Utils
    {
        /// <summary>
        /// Stored as GetToastFun even though the method is named ToastCallback; ToastTimeCallback
        /// likewise fills GetToastTimeFun.
        /// </summary>
        public static unsafe void ToastCallback(delegate*<string, void> function)
        {
            UtilsHandler.GetToastFun = function;
        }

        public static unsafe void ToastTimeCallback(delegate*<TTCalendar, void> function)
        {
            UtilsHandler.GetToastTimeFun = function;
        }

        public static unsafe void TestRemindValidCallback(delegate*<TASK, void> function)
        {
            UtilsHandler.TestRemindValidFun = function;
        }

        public static unsafe void TestTaskIsModifiedInEarlyMorningCallback(delegate*<TTCalendar, TTCalendar, void> function)
        {
            UtilsHandler.TestTaskIsModifiedInEarlyMorningFun = function;
        }

        public static unsafe void ToastRepeatCountRemainingCallback(delegate* <TASK, void> function)
        {
            UtilsHandler.ToastRepeatCountRemainingFun = function;
        }

        /// <summary>
        /// The remote user id pointer returns a long, while GetUserIdCallback below registers one
        /// that returns a string.
        /// </summary>
        public static unsafe void GetCurrentRemoteUserIdCallback(delegate*<long> function)
        {
            UtilsHandler.GetCurrentRemoteUserIdFun = function;
        }

        public static unsafe void GetUserIdCallback(delegate*<string> function)
        {
            UtilsHandler.GetUserIdFun = function;
        }

        /// <summary>
        /// Runs UtilsHandler.DetachDll directly; whatever detaching involves is defined there, not
        /// here.
        /// </summary>
        public static void DetachDll()
        {
            UtilsHandler.DetachDll();
        }
    }
}
