/*
 * Code-behind for a task detail page: it handles the task's attachment list (open, download, save
 * a copy, upload, retry, delete, drag-and-drop), inline editing of the title, content, description
 * and checklist text with clickable tags, the reminder popups, and the add-comment panel.
 * Attachment rows are found by matching a control's Tag, or the "attachmentId" header of a
 * WebClient, against attachmentProvider.displayAttachmentList. The static WebClient callbacks then
 * change the row's visibility strings and progress value. Attachment changes are written through
 * AttachmentDao, after which reviseTaskModel.attachments is reloaded and taskChangeCallback is
 * notified.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using EventBus;
using Ical.Net.Evaluation;
using gartaVia.Dal;
using gartaVia.Event;
using gartaVia.Models;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.Util.DateParser;
using gartaVia.Util.Provider;
using gartaVia.ViewModels;
using Application = System.Windows.Application;
using TextBox = System.Windows.Controls.TextBox;

namespace gartaVia.Views
{
    /// <summary>
    /// RightDetailPage.xaml 的交互逻辑
    /// </summary>
    public partial class RightDetailPage : Page, CenterListPage.TaskItemNavigateCallback
    {

        /// <summary>
        /// Shows a save dialog and, on OK, starts the download into the chosen path and stores that
        /// path with downloadStatus 1. The DownloadFile call is not awaited, so the row is finished
        /// later by Completed. Cancelling the dialog changes nothing.
        /// </summary>
        private async Task DownloadAttachment(AttachmentViewModel selectAttachment)
        {
            var saveFile = new System.Windows.Forms.SaveFileDialog();
            saveFile.FileName = selectAttachment.FileName;
            if (saveFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The progress bar is shown before any bytes arrive, so the row changes state as
                // soon as the user confirms the dialog.
                selectAttachment.ProgressBarVisibility = "Visible";
                //dialog ok button pressed
                var foldPath = saveFile.FileName;
                // LocalPath is set at once, but Completed later overwrites it with the path read
                // back from the stored record.
                selectAttachment.LocalPath = foldPath;
                var attachmentDownloadUtils = new AttachmentDownloadUtils(reviseTaskModel.projectId, reviseTaskModel.id, selectAttachment.id, "");
                attachmentDownloadUtils.DownloadFile(foldPath);
                var attachment = await AttachmentDao.GetAttachmentById(selectAttachment.id);
                // This code writes status 1 when a download starts, and Completed writes 2 when
                // the transfer ends without error or cancellation.
                attachment.downloadStatus = 1;
                attachment.localPath = foldPath;
                await AttachmentDao.UpdateAttachment(attachment);
            }
        }

        private async void attachmentTitle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The sender's Tag carries the attachment id. Clicks whose id is no longer in the
            // displayed list are ignored.
            var selectAttachment = attachmentProvider.displayAttachmentList.FirstOrDefault(p => p.id == ((TextBlock)sender).Tag.ToString());
            if (selectAttachment != null)
            {
                await TryOpenFile(selectAttachment);
            }
        }

        /// <summary>
        /// The file is opened only when the row's download button is hidden and the file exists at
        /// LocalPath. In any other case, for example when a downloaded file was later deleted from
        /// disk, it falls back to the download dialog.
        /// </summary>
        private async Task TryOpenFile(AttachmentViewModel selectAttachment)
        {
            if (selectAttachment.DownloadVisibility == "Collapsed" && File.Exists(selectAttachment.LocalPath))
            {
                try
                {
                    // UseShellExecute lets the operating system open the file with its associated
                    // application instead of trying to run it as an executable.
                    Process.Start(new ProcessStartInfo(selectAttachment.LocalPath) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    // Failures such as a file type with no associated program are shown as a toast
                    // instead of being thrown.
                    Utils.Toast(ex.Message);
                }
            }
            else
            {
                await DownloadAttachment(selectAttachment);
            }
        }

        private async void attachmentSaveGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled keeps this click from bubbling up to the MouseLeftButtonUp
            // handlers of enclosing elements.
            e.Handled = true;
            var selectAttachment = attachmentProvider.displayAttachmentList.FirstOrDefault(p => p.id == ((Grid)sender).Tag.ToString());
            if (selectAttachment == null)
            {
                return;
            }
            // A copy can only be saved from an already downloaded local file. If LocalPath does
            // not exist, the click does nothing.
            if (File.Exists(selectAttachment.LocalPath))
            {
                var saveFile =  new  System.Windows.Forms.SaveFileDialog();
                saveFile.FileName = selectAttachment.FileName;
                if  (saveFile.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    //dialog ok button pressed
                    var foldPath = saveFile.FileName;
                     try {
                        // The overwrite flag lets the copy replace a file the user picked in the
                        // dialog.
                        File.Copy(selectAttachment.LocalPath, foldPath, true);
                     }catch (IOException ioException) {
                        Utils.Toast(ioException.Message);
                     }
                }
            }
        }

        /// <summary>
        /// Runs when a download finishes. It is static, so it reaches the row through the static
        /// attachmentProvider and the "attachmentId" header on the WebClient that raised the event.
        /// </summary>
        public static async void Completed(object sender, AsyncCompletedEventArgs e)
        {
            var webClient = sender as WebClient;
            // GetValues returns an array of header values, and only the first one is used as the
            // id.
            var headerId = webClient.Headers.GetValues("attachmentId");
            var selectAttachment =
                attachmentProvider.displayAttachmentList.FirstOrDefault(p => p.id == headerId[0]);
            if (selectAttachment != null)
            {
                // On error or cancellation the progress bar is hidden and the download button is
                // shown again so the user can retry. The stored status stays at 1.
                if (e.Error != null || e.Cancelled)
                {
                    selectAttachment.ProgressBarVisibility = "Collapsed";
                    selectAttachment.DownloadVisibility = "Visible";
                    return;
                }
                // Only image attachments get the save-a-copy button after downloading.
                if (selectAttachment.FileType == "IMAGE")
                {
                    selectAttachment.SaveVisibility = "Visible";

                }
                selectAttachment.ProgressBarVisibility = "Collapsed";
                selectAttachment.DownloadVisibility = "Collapsed";

               // LocalPath is taken from the stored record that DownloadAttachment wrote, and the
               // record is then marked with status 2.
               var attachment = await AttachmentDao.GetAttachmentById(headerId[0]);
               selectAttachment.LocalPath=attachment.localPath;
               attachment.downloadStatus = 2;
               await AttachmentDao.UpdateAttachment(attachment);
            }
        }

        /// <summary>
        /// Each progress event sets the visibility strings again, so the row shows progress even if
        /// the download was not started from DownloadAttachment.
        /// </summary>
        public static  void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            var webClient = sender as WebClient;
            var headerId = webClient.Headers.GetValues("attachmentId");
            var selectAttachment =
                attachmentProvider.displayAttachmentList.FirstOrDefault(p => p.id == headerId[0]);
            if (selectAttachment != null)
            {
                selectAttachment.ProgressBarVisibility = "Visible";
                selectAttachment.DownloadVisibility = "Collapsed";
                selectAttachment.DownloadProgressPercentage = e.ProgressPercentage;

            }
        }


        /// <summary>
        /// Upload counterpart of Completed. It hides the progress bar and the download and upload
        /// buttons, and shows the save button for images.
        /// </summary>
        public static async void UploadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            var webClient = sender as WebClient;
            var headerId = webClient.Headers.GetValues("attachmentId");
            var selectAttachment =
                attachmentProvider.displayAttachmentList.FirstOrDefault(p => p.id == headerId[0]);
            if (selectAttachment == null)
            {
                return;
            }


            if (selectAttachment.FileType == "IMAGE")
            {
                selectAttachment.SaveVisibility = "Visible";
            }
            selectAttachment.ProgressBarVisibility = "Collapsed";
            selectAttachment.DownloadVisibility = "Collapsed";
              selectAttachment.UploadVisibility = "Collapsed";
            
        }

        /// <summary>
        /// Reports upload progress on the same DownloadProgressPercentage property that downloads
        /// use.
        /// </summary>
        public static  void UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            var webClient = sender as WebClient;
            var headerId = webClient.Headers.GetValues("attachmentId");
            var selectAttachment =
                attachmentProvider.displayAttachmentList.FirstOrDefault(p => p.id == headerId[0]);
            if (selectAttachment != null)
            {
                selectAttachment.ProgressBarVisibility = "Visible";
                selectAttachment.DownloadVisibility = "Collapsed";
                selectAttachment.UploadVisibility = "Collapsed";
                // The percentage is computed in long arithmetic before dividing. For example,
                // 2,500 of 10,000 bytes gives 250,000 / 10,000 = 25.
                selectAttachment.DownloadProgressPercentage = Convert.ToInt16(( e.BytesSent * 100L / e.TotalBytesToSend));

            }
        }

        /// <summary>
        /// Sets a flag that attachmentImageHoverGrid_MouseLeftButtonUp requires, so a mouse-up on
        /// the image grid opens the file only when the press also started on an attachment.
        /// </summary>
        private void attachment_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {

            isMouseDownOnDetail = true;

        }


        private async void attachmentImageHoverGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!isMouseDownOnDetail)
            {
                return;
            }
            // The flag is cleared before the lookup, so one press opens the file at most once.
            isMouseDownOnDetail = false;
            var selectAttachment = attachmentProvider.displayAttachmentList.FirstOrDefault(p => p.id == ((Grid)sender).Tag.ToString());
            if (selectAttachment == null)
            {
                return;
            }
            await TryOpenFile(selectAttachment);
        }

        /// <summary>
        /// Removes the row from the view first, then marks the record deleted, reloads the task's
        /// attachment array from the DAO so it leaves out the deleted record, notifies listeners,
        /// and queues a sync.
        /// </summary>
        private async void attachmentDeleteGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var selectAttachment = attachmentProvider.displayAttachmentList.FirstOrDefault(p => p.id == ((Grid)sender).Tag.ToString());
            if (selectAttachment == null)
            {
                return;
            }
            attachmentProvider.displayAttachmentList.Remove(selectAttachment);
            await AttachmentDao.FakeDeleteAttachment(selectAttachment.id);
            reviseTaskModel.attachments = (await AttachmentDao.GetTaskAttachments(reviseTaskModel.id)).ToArray();
            taskChangeCallback.OnTaskChanged(reviseTaskModel, false, "", "", "", false);
            // A sync status with value 0 is recorded for the task before TryToSync is called.
            await SyncStatusDao.AddSyncStatus(reviseTaskModel.id, 0);
            TryToSync();

        }

        /// <summary>
        /// Hides the back-arrow area and asks subscribers to go back through a DetailBackEvent.
        /// </summary>
        private void TaskBackGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            taskBackPathGrid.Visibility = Visibility.Collapsed;
            eventBus.Post(new DetailBackEvent());
        }

        /// <summary>
        /// Dropping files uploads them. It needs a network connection, passes the limit checks,
        /// skips unsupported types with a toast, and finally reloads the list and the task model.
        /// </summary>
        private async void Attachment_Drag(object sender, System.Windows.DragEventArgs e) {
            e.Handled = true;
            try {
                if (!Utils.IsNetworkAvailable()) {
                    eventBus.Post(new ToastEvent {ToastText = Utils.GetString("No_Network")});
                    return;
                }
                var fileNames = (Array) e.Data.GetData(System.Windows.DataFormats.FileDrop);
                if (fileNames != null && fileNames.Length > 0)
                {
                    
                    // Without the isPro setting, only the first dropped file is kept. The loop
                    // copies the first element into a one-element array and breaks, so dropping
                    // three files uploads at most one.
                    if (!(bool)Properties.Settings.Default["isPro"])
                    {
                        var newFileNames=Array.CreateInstance(typeof (string),1);
                        foreach (var file in fileNames)
                        {
                            newFileNames.SetValue(file, 0);
                            fileNames = newFileNames;
                            break;
                        }
                    }
                    // The limit check runs on the possibly trimmed list, so a non-Pro drop is
                    // counted as at most one file.
                    var verictInt = await CheckAttachmentLimit(fileNames);
                    if(!verictInt) return;

                    foreach (var file in fileNames) {
                        if (File.Exists(file.ToString())) {
                            string filepath = file.ToString();
                            // The name is the text after the last backslash. For example,
                            // C:\docs\a.png gives a.png.
                            var filename =
                                file.ToString().Split(new char[] {'\\'}).Last();
                            if (AttachmentProvider.GetFileType(filename) !=
                                Constants.AttachmentKind.OTHER) {
                                await UploadAttachment(filename, filepath);
                            } else {
                                eventBus.Post(new ToastEvent {
                                    ToastText = Utils.GetString("Attachment_type_Limit")
                                });
                            }
                        }
                    }

                    // This runs after every upload in the loop has been awaited, so the reloaded
                    // list and array include the new attachments.
                    LoadAttachment();
                    reviseTaskModel.attachments = (await AttachmentDao.GetTaskAttachments(reviseTaskModel.id))
                        .ToArray();
                    taskChangeCallback.OnTaskChanged(reviseTaskModel, false, "", "", "", false);
                }
                
            } catch (Exception exc) {
                // Any exception, including one from an upload, is shown as a toast.
                Utils.Toast(exc.Message);
            }
        }

        /// <summary>
        /// Counts the dropped files that exist and have a supported type, then applies two limits
        /// in turn: the remaining allowance from Utils.GetResidueAttachmentCount, and the per-task
        /// limit taskAttachmentNumber. Returns false after showing a dialog if either limit is
        /// exceeded.
        /// </summary>
        private async Task<bool> CheckAttachmentLimit(Array fileNames)
        {
            int fileLength = 0;
            foreach (var file in fileNames)
            {
                if (File.Exists(file.ToString()) && AttachmentProvider.GetFileType(file.ToString()) != Constants.AttachmentKind.OTHER)
                {
                    fileLength++;
                }
            }
            var attachmentResidue =  await Utils.GetResidueAttachmentCount(fileLength);
            // If the remaining allowance is smaller than the number of files, Pro users see a
            // plain limit dialog and other users see the upgrade window.
            if (attachmentResidue<fileLength)
            {
                if ((bool)Properties.Settings.Default["isPro"])
                {
                    new CustomerDialog(Application.Current.FindResource("Limit_Tips").ToString(), Application.Current.FindResource("Attachments_Limit").ToString(), MessageBoxButton.OK) { Owner = Window.GetWindow(this) }.ShowDialog();
                }
                else
                {
                    new UpdateMessageWindow(Application.Current.FindResource("More_Attachments_Title").ToString(), Application.Current.FindResource("More_Attachments_Content").ToString()) { Owner = Window.GetWindow(this) }.ShowDialog();
                }
                return false;
            }
            var localCountLimit = (int) await Utils.GetUserLimit(Constants.LimitKind.taskAttachmentNumber); 
            // Worked example with a per-task limit of 5 and 3 attachments shown: 2 new files give
            // 5, which is allowed, while 3 new files give 6, which is rejected.
            if (attachmentProvider.displayAttachmentList.Count+fileLength>localCountLimit)
            {
                new CustomerDialog(Application.Current.FindResource("Limit_Tips").ToString(), Utils.GetString("Task_Attachments_Limit_Content"), MessageBoxButton.OK) { Owner = Window.GetWindow(this) }.ShowDialog();
                return false;
            }

            return true;


        } 

        /// <summary>
        /// Setting an effect and marking the event handled lets the text box accept file drops
        /// during drag-over.
        /// </summary>
        private void TextBox_PreviewDragOver(object sender, System.Windows.DragEventArgs e) {
            e.Effects = DragDropEffects.Move;
            e.Handled = true;
        }

        /// <summary>
        /// Retries an upload for the record whose id is in the Grid's Tag. If no record is found,
        /// nothing happens.
        /// </summary>
        private async void attachmentUploadGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var attachment = await AttachmentDao.GetAttachmentById(((Grid)sender).Tag.ToString());
            if (attachment != null)
            {
                var AttachmentUploadUtils = new AttachmentUploadUtils(reviseTaskModel.projectId,reviseTaskModel.id, attachment);
                AttachmentUploadUtils.UpFile();
            }


        }

        private void page_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Any left-button release on the page collapses the left project list.
            eventBus.Post(new MenuEvent {leftProjectListVisibility = Visibility.Collapsed});
        }

        private void taskTitleTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The title, content and description handlers share HideTagOverTextBlock, each passing
            // its own TextBlock and TextBox pair.
            HideTagOverTextBlock(taskTitleTextBlock, taskTitleTextBox);
        }

        private void taskContentTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideTagOverTextBlock(taskContentTextBlock, taskContentTextBox);
        }

        private void taskDescribeTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideTagOverTextBlock(taskDescribeTextBlock, taskDescribeTextBox);
        }

        /// <summary>
        /// 隐藏textBlock，显示textBox
        /// </summary>
        /// <param name="textBlock"></param>
        /// <param name="textBox"></param>
        private async void HideTagOverTextBlock(TextBlock textBlock, TextBox textBox)
        {
            // A hand cursor together with a non-blank App.mouseTagName means the click landed on a
            // tag. The tag is then selected through the event bus and the detail grid is hidden,
            // instead of the text switching into edit mode.
            if (textBlock.Cursor == Cursors.Hand && !string.IsNullOrWhiteSpace(App.mouseTagName))
            {
                eventBus.Post(new TagSelectEvent { tagName = App.mouseTagName });
                page.Cursor = null;
                taskDetailGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                textBlock.Visibility = Visibility.Collapsed;
                textBox.Visibility = Visibility.Visible;
                // The one-millisecond delay gives layout a turn, so the TextBox that was just made
                // visible can take keyboard focus.
                await Task.Delay(1);
                Keyboard.Focus(textBox);
            }
        }

        private void taskTitleTextBlock_MouseMove(object sender, MouseEventArgs e)
        {
            // The index lists mark the tag ranges. TagUtils uses them to show a hand cursor when
            // the pointer is over a tag.
            TagUtils.ChangeCursorOverTag(e, taskTitleTextBlock, titleHighIndexList);
        }

        private void taskContentTextBlock_MouseMove(object sender, MouseEventArgs e)
        {
            TagUtils.ChangeCursorOverTag(e, taskContentTextBlock, contentHighIndexList);
        }

        private void taskDescribeTextBlock_MouseMove(object sender, MouseEventArgs e)
        {
            TagUtils.ChangeCursorOverTag(e, taskDescribeTextBlock, describeHighIndexList);
        }

        private void checkListItemTextBlock_MouseMove(object sender, MouseEventArgs e)
        {
            var tb = sender as TextBlock;
            // A checklist TextBlock's Tag holds its item id. Items that are not found are ignored.
            var item = checkListItems.FirstOrDefault(p => p.id == tb.Tag.ToString());
            if (item != null)
            {
                TagUtils.ChangeCursorOverTag(e, tb, item.CheckListHighIndexList);
            }
        }

        private async void checkListItemTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tb = sender as TextBlock;
            // Same tag-or-edit choice as HideTagOverTextBlock, but the edit switch goes through
            // the item's visibility strings because the controls come from a ListView template.
            if (tb.Cursor == Cursors.Hand && !string.IsNullOrWhiteSpace(App.mouseTagName))
            {
                eventBus.Post(new TagSelectEvent { tagName = App.mouseTagName });
                page.Cursor = null;
                taskDetailGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                var item = checkListItems.FirstOrDefault(p => p.id == tb.Tag.ToString());
                if (item == null)
                {
                    return;
                }
                item.TextBlockVisibility = "Collapsed";
                item.TextBoxVisibility = "Visible";
                await Task.Delay(1);
                // The item's position in checkListItems is used to fetch the ListViewItem
                // container that shows it.
                var listViewItem = ListViewDropManage.GetListViewItem(taskContentListView,
                    checkListItems.IndexOf(item));
                if (listViewItem != null)
                {
                    // Walks a fixed path in the item's visual tree, taking the first child four
                    // times and then the child at index 1, to reach the edit TextBox. Changing the
                    // item template's structure changes what this path reaches.
                    Keyboard.Focus(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(
                        VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(listViewItem, 0), 0), 0), 0), 1) as TextBox);
                }
            }
        }

        private void checkListItemTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBlock;
            var item = checkListItems.FirstOrDefault(p => p.id == tb.Tag.ToString());
            if (item != null)
            {
                // Applies tag highlighting when the checklist TextBlock loads, using the same
                // index list that the hover handler reads.
                TagUtils.HighLightTitle(tb, item.CheckListHighIndexList);
            }
        }

        private void chooseTimePopupHourTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing the mouse on the hour box opens or closes the reminder popup.
            ToggleReminderPopup();

        }

        private void chooseTimePopup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the time popup closes whichever reminder popups are open.
            if (reminderPopup.IsOpen)
            {
                reminderPopup.IsOpen = false;
            }
            if (selectReminderPopup.IsOpen)
            {
                selectReminderPopup.IsOpen = false;
            }
        }


        /// <summary>
        /// Toggles the add-comment panel. The control is created on first use, and later clicks
        /// only show the panel again. Focus moves to the input each time it opens.
        /// </summary>
        private void TaskDetailCommentGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (addCommentGrid.Visibility==Visibility.Collapsed)
            {
                if (_addCommentCtrl==null||!_addControlInitialized)
                {
                    TryInitAddCommentCtrl(new CommentEditViewModel());
                    _addControlInitialized = true;
                }
                else
                {
                    addCommentGrid.Visibility = Visibility.Visible;
                }
                _addCommentCtrl.FocusInput();
                if (_addCommentCtrl.EditModel==null)
                {
                    _addCommentCtrl.EditModel=new CommentEditViewModel();
                }
                // The top line is shown only when the editor's CommentCount is 0.
                _addCommentCtrl.EditModel.ShowTopLine = _addCommentCtrl.EditModel.CommentCount == 0;
            }
            else
            {
                addCommentGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void taskDetailScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (addCommentGrid.Visibility==Visibility.Visible &&commentDisplayListPanel.Visibility==Visibility.Visible
               && _commentDisplayCtrl!=null && _addCommentCtrl!=null &&_addCommentCtrl.EditModel!=null)
            {
                // Within 10 pixels of the bottom, the recent-comment preview is hidden. For
                // example, ScrollableHeight 500 and offset 495 give 5, which is under 10. At
                // offset 0 neither branch runs and the flag stays as it was.
                if (((ScrollViewer) sender).ScrollableHeight - e.VerticalOffset < 10)
                {
                    _addCommentCtrl.EditModel.ShowRecentComment = false;
                    return;
                }

                if (e.VerticalOffset>0)
                {
                    _addCommentCtrl.EditModel.ShowRecentComment = true;
                }
            }
        }


    }
}
