/*
 * Code-behind for a detail task item that also shows tags and a project name. OnDataBind creates a
 * DisplayItemController from the DataContext, and every task operation, click, tag event and
 * project-name click is delegated to it. Only SetPriority, the item click and the right click use
 * ?.. The date, completion, tag and project handlers assume a controller already exists.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.ViewModels;

namespace gartaVia.Views.TaskList.Item
{
    /// <summary>
    /// DetailItem3.xaml 的交互逻辑
    /// </summary>
    public partial class DetailItem3 : ITaskOperation
    {
        /// <summary>
        /// Null until OnDataBind. Each bind replaces it, so all later calls act on the model bound
        /// most recently.
        /// </summary>
        private DisplayItemController _controller;
        public DetailItem3()
        {
            InitializeComponent();
        }

        public void SetPriority(int priority)
        {
            _controller?.SetPriority(priority);
        }

        public void SetDate(string key)
        {
            // No null guard, so calling this before binding throws a NullReferenceException.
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
            // A non-DisplayItemModel DataContext becomes a null model here because of the as cast.
            _controller = new DisplayItemController(this, DataContext as DisplayItemModel);
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void OnItemClick(object sender, MouseButtonEventArgs e)
        {
            _controller?.SelectItem();
        }

        [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
        protected virtual void OnRightClick(object sender, MouseButtonEventArgs e)
        {
            _controller?.ShowOperationDialogSafely();
        }

        private void TagMouseEnter(object sender, MouseEventArgs e)
        {
            // The sender is passed on so the controller can work out which tag element the pointer
            // entered. OnTagClick below does the same for clicks.
            _controller.OnTagMouseEnter(sender, e);
        }

        private void OnTagDelete(object sender, string tag)
        {
            _controller.OnTagDelete(tag);
        }

        private void OnTagClick(object sender, MouseButtonEventArgs e)
        {
            _controller.OnTagClick(sender, e);
        }

        private void OnProjectNameClick(object sender, MouseButtonEventArgs e)
        {
            // Unguarded: a project-name click that arrives before OnDataBind throws.
            _controller.NavigateProject();
        }
    }
}
