/*
 * Code-behind for a detail task item. It keeps one DisplayItemController, which is rebuilt from
 * the current DataContext whenever OnDataBind fires. Priority, date, completion, click and
 * right-click requests are forwarded to that controller. Calls guarded with ?. do nothing before
 * the first bind, but the unguarded ones need the controller to exist already.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.ViewModels;

namespace gartaVia.Views.TaskList.Item
{
    /// <summary>
    /// DetailItem1.xaml 的交互逻辑
    /// </summary>
    public partial class DetailItem1 : ITaskOperation
    {
        /// <summary>
        /// Stays null until OnDataBind runs, and each later bind swaps in a new controller for the
        /// new DataContext.
        /// </summary>
        private DisplayItemController _controller;

        public DetailItem1()
        {
            InitializeComponent();
        }

        public void SetPriority(int priority)
        {
            _controller?.SetPriority(priority);
        }

        public void SetDate(string key)
        {
            // This call, ClearDate, SelectDate and ToggleTaskCompleted have no null check, so
            // calling them before OnDataBind throws a NullReferenceException.
            _controller.SetDate(key);
        }

        public void ClearDate()
        {
            _controller.ClearDate();
        }

        public void SelectDate(bool relative)
        {
            _controller.SelectDate(relative);
        }

        public void ToggleTaskCompleted()
        {
            _controller.ToggleItemCompleted();
        }

        private void OnDataBind(object sender, DependencyPropertyChangedEventArgs e)
        {
            // If DataContext is not a DisplayItemModel, the as cast yields null and the controller
            // is still constructed with that null model.
            _controller = new DisplayItemController(this, DataContext as DisplayItemModel);
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        private void OnItemClick(object sender, MouseButtonEventArgs e)
        {
            _controller?.SelectItem();
        }

        [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
        protected virtual void OnRightClick(object sender, MouseButtonEventArgs e)
        {
            _controller?.ShowOperationDialogSafely();
        }
    }
}
