/*
 * Code-behind for a second detail task item layout, with the same members as DetailItem1. It
 * builds a DisplayItemController from the DataContext in OnDataBind and hands every public task
 * operation and mouse event to it. SetPriority and the click handlers tolerate a missing
 * controller, but the date and completion methods do not.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace gartaVia.Views.TaskList.Item
{
    /// <summary>
    /// DetailItem2.xaml 的交互逻辑
    /// </summary>
    public partial class DetailItem2 : ITaskOperation
    {
        /// <summary>
        /// Remains null until the first OnDataBind call, and is replaced on every rebind.
        /// </summary>
        private DisplayItemController _controller;

        public DetailItem2()
        {
            InitializeComponent();
        }


        public void SetPriority(int priority)
        {
            _controller?.SetPriority(priority);
        }

        public void SetDate(string key)
        {
            // Requires a prior OnDataBind. Without it, _controller is null and this call and the
            // ones below throw.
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
            // The model is cast with as, so a DataContext of another type reaches the controller
            // as null instead of failing the cast.
            _controller = new DisplayItemController(this, DataContext as ViewModels.DisplayItemModel);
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
