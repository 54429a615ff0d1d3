/*
 * A WPF window that drives a task invitation flow through Communicator: it creates an invitation
 * for the stored project and task, then opens, accepts or declines the invitation whose id is
 * typed into AttendIdText, showing any non-empty result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using gartaVia.Util;

namespace gartaVia.Views.Agenda
{
    public partial class AgendaMockWindow : Window
    {
        private readonly string _projectId;
        private readonly string _taskId;

        public AgendaMockWindow(string projectId, string taskId)
        {
            _projectId = projectId;
            _taskId = taskId;
            InitializeComponent();
        }

        /// <summary>
        /// Leaves _projectId and _taskId null, so OnAttendClick passes nulls to CreateTaskAttend.
        /// </summary>
        public AgendaMockWindow() => InitializeComponent();

        private async void OnAttendClick(object sender, RoutedEventArgs e)
        {
            var invitationId = await Communicator.CreateTaskAttend(_projectId, _taskId);
            // The new id lands in InvatitionIdText, not AttendIdText; on an empty result the
            // earlier text stays.
            if (!string.IsNullOrEmpty(invitationId)) InvatitionIdText.Text = invitationId;
        }

        private async void OnOpenClick(object sender, RoutedEventArgs e)
        {
            var resp = await Communicator.OpenInvitation(AttendIdText.Text);
            if (!string.IsNullOrEmpty(resp)) MessageBox.Show(resp);
        }

        private async void OnAcceptClick(object sender, RoutedEventArgs e)
        {
            // Accept and decline differ only in the status string passed to EchoInvitation.
            var resp = await Communicator.EchoInvitation(AttendIdText.Text, "accepted");
            if (!string.IsNullOrEmpty(resp)) MessageBox.Show(resp);
        }

        private async void OnDeclineClick(object sender, RoutedEventArgs e)
        {
            var resp = await Communicator.EchoInvitation(AttendIdText.Text, "declined");
            if (!string.IsNullOrEmpty(resp)) MessageBox.Show(resp);
        }
    }
}
