/*
 * Lets the host register three function pointers, two for choice dialogs and one for the end of a
 * decision, each stored in a static field of SingleRepeatHandler and replacing any earlier one.
 */
using System.Collections.Generic;
using KotlinModels;
namespace RenvaTia
{
    public class ModifySingleRepeat
    {
        public static unsafe void ShowDeleteChoiceDialogCallback(delegate*<List<string>, string> function)
        {
            SingleRepeatHandler.ShowDeleteChoiceDialogFun = function;
        }

        public static unsafe void ShowUpdateDateChoiceDialogCallback(delegate*<List<string>, string> function)
        {
            SingleRepeatHandler.ShowUpdateDateChoiceDialogFun = function;
        }

        /// <summary>
        /// This pointer returns nothing and receives a string, a task list and an undo model.
        /// </summary>
        public static unsafe void OnEndDeterminedCallback(delegate*<string,List<TASK>,TaskDeletedUndoModel ,void> function)
        {
            SingleRepeatHandler.OnEndDeterminedFun = function;
        }
    }
}
