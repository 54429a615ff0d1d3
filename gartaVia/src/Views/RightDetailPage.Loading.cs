/*
 * Loads the secondary parts of the task detail page for the task held in reviseTaskModel:
 * attachments, comments, the repeat marker, the assignee picker and the move-to-project menu.
 * Comments come from the local CommentDao first; the CommentManager singleton is then asked to
 * merge remote comments, and its merge event reloads the local list. Adding a comment saves it,
 * rebuilds both comment controls, and writes the new count back to the task with a sync status
 * entry. The methods share reviseTaskModel, attachmentProvider, avatarlist and the two comment
 * control fields. Several loaders are async void, so their UI changes land after the caller has
 * already moved on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Properties;
using gartaVia.Util;
using gartaVia.Util.Provider;
using gartaVia.ViewModels;
using AttachmentProvider = gartaVia.Util.Provider.AttachmentProvider;

namespace gartaVia.Views
{
    public partial class RightDetailPage : Page, CenterListPage.TaskItemNavigateCallback
    {
        /// <summary>
        /// Locks or unlocks the editable parts of the detail page together, e.g. while the move
        /// area is in use. Passing false makes the title, content and description text boxes
        /// read-only, disables the top grid, content list, mode grid and bottom grid, and shows the
        /// "No" cursor over the page. Passing true restores all of them and clears the page cursor.
        /// TaskDetailMoveGrid is made visible in both branches, so it stays usable either way.
        /// </summary>
        private void SetDetailPageEnable(bool enabled)
        {
            if (!enabled)
            {
                TaskDetailMoveGrid.Visibility = Visibility.Visible;
                page.Cursor = System.Windows.Input.Cursors.No;
                taskDetailTopGrid.IsEnabled = false;
                taskTitleTextBox.IsReadOnly = true;
                taskContentTextBox.IsReadOnly = true;
                taskDescribeTextBox.IsReadOnly = true;
                taskContentListView.IsEnabled = false;
                chooseModeGrid.IsEnabled = false;
                TaskDetailBottomGrid.IsEnabled = false;
            }
            else
            {
                TaskDetailMoveGrid.Visibility = Visibility.Visible;
                page.Cursor = null;
                taskDetailTopGrid.IsEnabled = true;
                taskTitleTextBox.IsReadOnly = false;
                taskContentTextBox.IsReadOnly = false;
                taskDescribeTextBox.IsReadOnly = false;
                taskContentListView.IsEnabled = true;
                chooseModeGrid.IsEnabled = true;
                TaskDetailBottomGrid.IsEnabled = true;
            }
        }

        /// <summary>
        /// 加载任务附件
        /// </summary>
        private async void LoadAttachment()
        {
            // Emptied before the await, so the page never shows attachments from the previous task
            // while the query runs.
            attachmentList.Clear();
            ObservableCollection<AttachmentModel> attachments = await AttachmentDao.GetTaskAttachments(reviseTaskModel.id);
            // A null result and an empty collection are handled alike: the attachment area is
            // collapsed.
            if (attachments == null || attachments.Count == 0)
            {
                taskAttachmentGrid.Visibility = Visibility.Collapsed;
                // The provider from the previous task may still be bound to
                // taskAttachmentListView, so its display list is cleared to empty the view.
                if (attachmentProvider != null)
                {
                    attachmentProvider.displayAttachmentList.Clear();
                }
                return;
            }
            // A new provider replaces any earlier one. The list view is rebound to it only after
            // sorting, so items appear in sorted order.
            attachmentProvider = new AttachmentProvider(reviseTaskModel, attachments);
            attachmentProvider.Sort();
            taskAttachmentGrid.Visibility = Visibility.Visible;
            taskAttachmentListView.ItemsSource = attachmentProvider.displayAttachmentList;
        }

        /// <summary>
        /// 加载评论
        /// </summary>
        private void TryLoadComments(bool showRecent = true)
        {
            // commentCount is kept as a string. TryParse leaves 0 for null, empty or non-numeric
            // text, so those cases take the collapse branch. "3" gives 3, which loads local
            // comments and then starts the remote merge.
            var commentCount = 0;
            int.TryParse(reviseTaskModel.commentCount, out commentCount);
            if (commentCount > 0)
            {
                //1.显示本地已保存评论
                TryLoadLocalComments(showRecent);
                //2.显示远程评论
                TryLoadRemoteComments();
            }
            else
            {
                addCommentGrid.Visibility = Visibility.Collapsed;
                commentDisplayListPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The handler is removed before it is added, so calling this once per task load keeps only
        /// one subscription on the singleton's event. Without the removal, each call would add
        /// another handler and each merge would reload the comments several times.
        /// </summary>
        private void TryLoadRemoteComments()
        {
            CommentManager.Instance.OnRemoteCommentMerged -= OnRemoteCommentMerged;
            CommentManager.Instance.OnRemoteCommentMerged += OnRemoteCommentMerged;
            CommentManager.Instance.MergeRemoteComments(reviseTaskModel.projectId, reviseTaskModel.id);
        }

        /// <summary>
        /// showRecent is passed through to ShowRecentComment. It has an effect only when there are
        /// at least five comments, e.g. 5 comments with showRecent true gives true, and 4 comments
        /// gives false.
        /// </summary>
        private async void TryLoadLocalComments(bool showRecent = true)
        {
            //显示所有评论
            var comments = await GetLocalCommentViewModels();
            if (comments.Count > 0)
            {
                // The edit model and the list view model refer to each other. The list model is
                // built with the edit model first, and its back reference is assigned right after.
                // Both controls are then created from this same pair.
                var editModel = new CommentEditViewModel()
                {
                    CommentList = comments,
                    ShowRecentComment = comments.Count >= 5 && showRecent,
                    ShowTopLine = comments.Count == 0,
                };
                var commentListViewModel = new CommentListViewModel(comments, editModel);
                editModel.ListViewModel = commentListViewModel;
                TryInitAddCommentCtrl(editModel);
                TryInitCommentDisplayCtrl(commentListViewModel);
            }
            else
            {
                // No stored comments hides both the list panel and the add-comment area, even when
                // commentCount said there were some.
                commentDisplayListPanel.Visibility = Visibility.Collapsed;
                addCommentGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void TryInitCommentDisplayCtrl(CommentListViewModel commentListViewModel)
        {
            // Each call builds a new display control and replaces whatever the panel held. The 55
            // bottom margin leaves room for the add-comment area, matching the value
            // AddCommentCtrlVisibleChanged sets when that area is shown.
            _commentDisplayCtrl = new CommentDisplayControl(commentListViewModel);
            commentDisplayListPanel.Margin = new Thickness(0,0,0,55);
            commentDisplayListPanel.Children.Clear();
            commentDisplayListPanel.Children.Add(_commentDisplayCtrl);
            commentDisplayListPanel.Visibility = Visibility.Visible;
        }

        private void TryInitAddCommentCtrl(CommentEditViewModel editCommentModel)
        {
            // Each call creates a fresh add-comment control bound to the given edit model. The
            // project id is set so the control knows which project the comment belongs to.
            _addCommentCtrl = new AddCommentControl(editCommentModel);
            _addCommentCtrl.ClearText();
            _addCommentCtrl.SetProjectId(reviseTaskModel.projectId);
            _addCommentCtrl.OnCommentAdded += async (sender, content) =>
            {
                // A null count would parse to 0 in TryLoadComments and collapse the comment area.
                // Setting "1" first makes the reload below take the load path.
                if(reviseTaskModel.commentCount == null)
                {
                    reviseTaskModel.commentCount = "1";
                }
                var newContent = await SaveNewAddComment(content);
                // TryLoadComments is not awaited, because the local load inside it is async void.
                // The scroll and the ShowRecentComment change below therefore act on the controls
                // that exist at this moment, before the reload has replaced them.
                TryLoadComments(showRecent: false);
                if (_commentDisplayCtrl != null)
                {
                    _commentDisplayCtrl.ScrollToBottom();
                }
                _addCommentCtrl.EditModel.ShowRecentComment = false;

                //update commentStatus
                SyncTaskCommentCount();
            };

            addCommentGrid.Children.Clear();
            addCommentGrid.Children.Add(_addCommentCtrl);
            addCommentGrid.Visibility = Visibility.Visible;
            _addCommentCtrl.FocusInput();

            // Attached on every initialisation of the add-comment control, so the list margin
            // follows the add-comment area's visibility.
            addCommentGrid.IsVisibleChanged += AddCommentCtrlVisibleChanged;
            _addControlInitialized = true;
        }

        /// <summary>
        /// Writes the comment count back to the task and saves it. The count comes from the display
        /// control's model when one exists; otherwise it is "1", which is the case for the first
        /// comment on a task. A sync status entry for the task is then recorded.
        /// </summary>
        private void SyncTaskCommentCount()
        {
            if (_commentDisplayCtrl != null)
            {
                reviseTaskModel.commentCount = _commentDisplayCtrl.Model.Count.ToString();
            }
            else
            {
                reviseTaskModel.commentCount = "1";
            }
            var taskViewModel = new TaskViewModel(reviseTaskModel);
            taskViewModel.UpdateOrInsertTask(true);
            SyncStatusDao.AddSyncStatus(reviseTaskModel.id, 0);
        }

        private void AddCommentCtrlVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The margin keeps the last comments from being covered by the add-comment area. It is
            // 0 while the area is hidden and 55 while it is shown.
            if ((bool)e.NewValue == false)
            {
                commentDisplayListPanel.Margin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                //添加评论过程中，调整评论内容的覆盖区域
                commentDisplayListPanel.Margin = new Thickness(0, 0, 0, 55);
            }
        }

        /// <summary>
        /// Builds view models for every stored comment of the task, in the order the DAO returns
        /// them. A reply has its title prefixed with the localized "reply" text and the replied-to
        /// user's name, e.g. "&lt;reply&gt; userName: text". The prefix is added only when the
        /// referenced comment is in the same result set. The change is made on the loaded models in
        /// memory before they are wrapped.
        /// </summary>
        private async Task<List<CommentViewModel>> GetLocalCommentViewModels()
        {
            var comments = new List<CommentViewModel>();
            var models = await CommentDao.GetCommentsByTaskSid(reviseTaskModel.id);
            foreach (var model in models)
            {
                if (!string.IsNullOrEmpty(model.replyCommentId))
                {
                    var replyModel =
                        models.FirstOrDefault(v => v.id == model.replyCommentId);
                    if (replyModel != null)
                    {
                        model.title = $"{Utils.GetString("reply")} {replyModel.userName}: {model.title}";
                    }
                }
            }
            if (models.Count > 0 && models != null && models.Count > 0)
            {
                foreach (var model in models)
                {
                    comments.Add(new CommentViewModel(model));
                }
            }
            return comments;
        }

        /// <summary>
        /// Raised by CommentManager after remote comments are merged into local storage. Reloading
        /// from the local store shows the merged result.
        /// </summary>
        private void OnRemoteCommentMerged(object sender, EventArgs e)
        {
            TryLoadLocalComments(showRecent: true);
        }

        //重复显示0-0-0
        private void SetRepertGridVisibility()
        {
            // Shows the repeat marker for any non-empty repeatFlag except "RRULE:FREQ=NONE", which
            // is the iCalendar rule text meaning no recurrence. A null or empty flag hides it.
            if (reviseTaskModel.repeatFlag != null && reviseTaskModel.repeatFlag != "" && reviseTaskModel.repeatFlag !="RRULE:FREQ=NONE")
            {
                this.repertGrid.Visibility = Visibility.Visible;
            }
            else
                this.repertGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sets up the assignee avatar and fills avatarlist with the project's share users. An
        /// assignee that is null, empty or "-1" counts as unassigned. An unassigned task in a
        /// project with more than one user shows the assign-other option. A single-user project
        /// hides all assignee controls and skips the list.
        /// </summary>
        private async Task LoadAssignee(TaskModel task)
        {
            if (task == null)
                return;
            ObservableCollection<ShareUserMode> shareUserlist = new ObservableCollection<ShareUserMode>();
            if (task.assignee != null && task.assignee != "" && task.assignee != "-1")
            {
                // The assignee is parsed as a long, so a non-numeric assignee string throws here.
                // The avatar is shown only when the user is already known to the local profile
                // store.
                var member = await UserPublicProfilesDao.GetUserInfoDBByuserIdAsync(long.Parse(task.assignee));
                //判断任务是否共享
                if (member != null)
                {
                    this.avatarComboBox.Visibility = Visibility.Visible;
                    this.avatarImage.ImageSource = Utils.GetImage(member.avatarUrl);
                    this.assignOtherGrid.Visibility = Visibility.Collapsed;
                    this.avatarImageRectangle.Visibility = Visibility.Visible;
                }
                shareUserlist = await Utils.GetShareUserList(task.projectId);
            }
            else
            {
                var project = await ProjectDao.QueryProjectListDBByIdAsync(task.projectId);
                if (project != null && project.userCount > 1)
                {
                    this.assignOtherGrid.Visibility = Visibility.Visible;
                    this.avatarComboBox.Visibility = Visibility.Visible;
                    avatarImageRectangle.Visibility = Visibility.Collapsed;
                    shareUserlist = await Utils.GetShareUserList(task.projectId);
                }
                else
                {
                    this.assignOtherGrid.Visibility = Visibility.Collapsed;
                    this.avatarImageRectangle.Visibility = Visibility.Collapsed;
                    this.avatarComboBox.Visibility = Visibility.Collapsed;
                }
            }
            // A null or empty share list leaves avatarlist and the combo selection as they were.
            if (shareUserlist != null && shareUserlist.Count != 0)
            {
                avatarlist.Clear();
                
                // The first entry stands for "no assignee" with userId "-1". This lets
                // SelectedIndex 0 select it below.
                avatarlist.Add(new AvatarComboxBoxItemViewModel()
                {
                    isNoAvatar = true,
                    userId = "-1"
                });
                foreach (var item in shareUserlist)
                {
                    // Only accepted share users are listed, and each userId is listed at most
                    // once. The logged-in user is labelled with the "Me" resource; others use
                    // displayName, or username when displayName is null or empty.
                    if (item.isAccept &&
                    !avatarlist.Any(p => p.userId == item.userId.ToString()))
                    {
                        avatarlist.Add(new AvatarComboxBoxItemViewModel()
                        {
                            isNoAvatar = false,
                            AvatarUrl = item.avatarUrl,
                            Name = item.userId.ToString() == Settings.Default["LoginUserId"].ToString() ? Application.Current.FindResource("Me").ToString() : (item.displayName == null || item.displayName == "") ? item.username : item.displayName,
                            userId = item.userId.ToString()
                        });
                    }
                    // Runs for every share user, accepted or not, so the local profile store
                    // matches the latest list.
                    await UserPublicProfilesDao.UpdateOrInsertUserInfoDBByuserCodeAsync(new UserPublicProfilesModel(item));
                    // With no image shown yet, the current item's avatar is used. Once an image is
                    // shown, it is replaced only by the item whose userId equals the assignee and
                    // whose avatarUrl equals the current source's string form. For unassigned
                    // tasks, every item after that first assignment is skipped.
                    if (this.avatarImage.ImageSource != null)
                    {
                        if (task.assignee == null || task.assignee == "" || task.assignee == "-1")
                        {
                            continue;
                        }
                        if (item.userId != long.Parse(task.assignee) || item.avatarUrl != avatarImage.ImageSource.ToString())
                        {
                            continue;
                        }
                    }
                    this.avatarImage.ImageSource = Utils.GetImage(item.avatarUrl);
                }
                // The handler is detached while the selection is set from code, so loading a task
                // does not run avatarComboBox_SelectionChanged as if the user had picked someone.
                // It is reattached afterwards.
                avatarComboBox.SelectionChanged -= avatarComboBox_SelectionChanged;
                if (string.IsNullOrWhiteSpace(task.assignee) || task.assignee == "-1")
                {
                    this.avatarComboBox.SelectedIndex = 0;
                }
                else
                {
                    // If the assignee is not among the listed users, this sets the selection to
                    // null.
                    this.avatarComboBox.SelectedItem = avatarlist.FirstOrDefault(p => p.userId == task.assignee);
                }
                avatarComboBox.SelectionChanged += avatarComboBox_SelectionChanged;
            }
        }

        /// <summary>
        /// 加载当前任务所属项目名
        /// </summary>
        private async void LoadCurrentProjectName()
        {
            // Async void: the move button's label is updated when the query returns. A project
            // that is not found leaves the label unchanged.
            var project = await ProjectDao.QueryProjectListDBByIdAsync(reviseTaskModel.projectId);
            SetProjectDisplayName(project);
        }

        private void SetProjectDisplayName(ProjectModel project)
        {
            if (project != null)
            {
                if (project.Isinbox)
                {
                    // The inbox is shown with the localized inbox name rather than its stored
                    // name.
                    TaskDetailMoveTextBlock.Text = Application.Current.FindResource("Left_Menu_Project_Inbox").ToString();
                }
                else
                {
                    TaskDetailMoveTextBlock.Text = project.name;
                }
            }
        }

        /// <summary>
        /// 加载项目列表
        /// </summary>
        private async Task LoadProjectMoveList(string projectId="")
        {
            // An empty or whitespace argument falls back to the task's own project. It returns
            // without building anything when there is no task or project id.
            if (string.IsNullOrWhiteSpace(projectId))
            {
                if (reviseTaskModel == null || reviseTaskModel.projectId == null)
                {
                    return;
                }
                projectId = reviseTaskModel.projectId;
            }
            // The async lambda is handed to RunOnUIThread and not awaited, so the Task returned
            // here does not wait for the menu to be built.
            Utils.RunOnUIThread(Dispatcher, async () =>
            {
                await LoadProjectList(projectId);
            });
        }

        /// <summary>
        /// 加载项目列表
        /// </summary>
        private async Task LoadProjectList(string projectId="")
        {
            // The full project list, including closed projects, is used only to find the current
            // project's name. The list without closed projects builds the menu, so a closed
            // current project can still be named but is not offered as a target.
            var projectSaveList = await ProjectDao.GetProjectListDBAsync();
            //筛除已关闭的清单
            var projectMoveSaveList = await ProjectDao.GetProjectListDBWithoutClosedAsync();
            var projectGroupSaveList = await ProjectGroupDao.GetProjectGroupListDBAsync();
            var projectUseToOrderList = new ObservableCollection<ProjectMoveListViewModel>();
            // The menu is cleared and rebuilt on every call, so items and Click subscriptions from
            // earlier loads do not pile up.
            TaskDetailMoveContextMenu.Items.Clear();
            try
            {
                // First throws InvalidOperationException when no project has this id. The catch
                // shows an empty label for "None" and the inbox label for any other unknown id.
                var currentProject = projectSaveList.First(p => p.id == projectId);
                SetProjectDisplayName(currentProject);
            }
            catch (InvalidOperationException)
            {
                if (projectId == "None")
                {
                    TaskDetailMoveTextBlock.Text = "";
                }
                else
                {
                    TaskDetailMoveTextBlock.Text = Application.Current.FindResource("Left_Menu_Project_Inbox").ToString();
                }
            }
            // The ordered list is computed before the group loop below removes entries from
            // projectMoveSaveList, so that removal does not affect it.
            projectUseToOrderList =
                ProjectMoveListViewModel.GetProjectUseToOrderList(projectMoveSaveList, projectGroupSaveList);

            //收集箱菜单项
            var inBoxProjectMenuItem = new MenuItem()
            {
                Header = new TextBlock()
                {
                    Text = Application.Current.FindResource("Left_Menu_Project_Inbox").ToString(),
                    VerticalAlignment = VerticalAlignment.Center
                },
                Template =
                         Application.Current.FindResource("MenuItemItemControlTemplate")
                             as ControlTemplate,
                Height = 36,
                Foreground = Utils.FindColorInResource("text_foreground_primary") as Brush,
                Tag = Settings.Default["InServerBoxId"].ToString(),
                TabIndex = (int)Settings.Default["InBoxId"],
                Icon = new Path()
                {
                    UseLayoutRounding = true,
                    Data = (Application.Current.FindResource("ic_svg_path_inbox_list") as Path).Data,
                    Stretch = Stretch.Uniform,
                    Width = 16,
                    Height = 16,
                    Fill = Settings.Default["InServerBoxId"].ToString() == projectId ? Utils.FindColorInResource("color_primary") as Brush : Utils.FindColorInResource("text_foreground_primary") as Brush,
                },
            };
            // The inbox entry is always added first, ahead of groups and ungrouped projects. When
            // it is the current project, both its icon and its text use the primary color.
            inBoxProjectMenuItem.Click += ProjectItemMenu_Click;
            TaskDetailMoveContextMenu.Items.Add(inBoxProjectMenuItem);
            if (Settings.Default["InServerBoxId"].ToString() == projectId)
            {
                inBoxProjectMenuItem.Foreground = Utils.FindColorInResource("color_primary") as Brush;
            }

            foreach (var item in projectUseToOrderList)
            {
                // Entries with type 0 are handled as groups: a folder item with its open projects
                // as children. Any other type is added as a top-level project item.
                if ((int)item.type == 0)
                {
                    var groupMenuItem = new MenuItem()
                    {
                        MinWidth = 210,
                        Header = item.Name,
                        Height = 36,
                        Tag = item.id,
                        Template =
                                 Application.Current.FindResource("MenuItemGroupControlTemplate")
                                     as ControlTemplate,
                        Foreground = Utils.FindColorInResource("text_foreground_primary") as Brush,
                        Icon = new Path()
                        {
                            UseLayoutRounding = true,
                            Data = (Application.Current.FindResource("ic_svg_path_folder_close") as Path).Data,
                            Stretch = Stretch.Uniform,
                            Width = 16,
                            Height = 16,
                            Fill = Utils.FindColorInResource("text_foreground_primary") as Brush,
                        }
                    };
                    // Each project placed under this group is removed from projectMoveSaveList,
                    // and i is stepped back so the element that moves into slot i is checked too.
                    // With [A(g1), B(g1), C(g2)] and group g1: A is taken and removed and i
                    // returns to 0; B is now at 0 and is taken; C is now at 0, does not match, and
                    // the loop ends with C left for later groups. The removal also means later
                    // groups do not rescan projects that are already placed.
                    for (int i = 0; i < projectMoveSaveList.Count; i++)
                    {
                        if (projectMoveSaveList[i].groupId == item.id)
                        {
                            var projectMoveItem = new MenuItem()
                            {
                                MinWidth = 150,
                                Header = new TextBlock()
                                { 
                                    Text = projectMoveSaveList[i].name,
                                    VerticalAlignment = VerticalAlignment.Center
                                },
                                Template =
                                         Application.Current.FindResource("MenuItemItemControlTemplate")
                                             as ControlTemplate,
                                Background = new SolidColorBrush(System.Windows.Media.Colors.White),
                                Height = 36,
                                Foreground = Utils.FindColorInResource("text_foreground_primary") as Brush,
                                Tag = projectMoveSaveList[i].id,
                                TabIndex = projectMoveSaveList[i]._Id,
                                Icon = new Path()
                                {
                                    UseLayoutRounding = true,
                                    Data = projectMoveSaveList[i].userCount > 1 ? (Application.Current.FindResource("ic_svg_path_share_list") as Path).Data : (Application.Current.FindResource("ic_svg_path_normal_list") as Path).Data,
                                    Stretch = Stretch.Uniform,
                                    Width = 16,
                                    Height = 16,
                                    Fill = projectMoveSaveList[i].id == projectId ? Utils.FindColorInResource("color_primary") as Brush : Utils.FindColorInResource("text_foreground_primary") as Brush,
                                }
                            };
                            projectMoveItem.Click += ProjectItemMenu_Click;
                            groupMenuItem.Items.Add(projectMoveItem);
                            // When the current project sits inside a group, the group's text and
                            // folder icon are highlighted as well as the project, so the current
                            // project's location shows even while the submenu is closed.
                            if (projectMoveSaveList[i].id == projectId)
                            {
                                projectMoveItem.Foreground = Utils.FindColorInResource("color_primary") as Brush;
                                groupMenuItem.Foreground = Utils.FindColorInResource("color_primary") as Brush;
                                (groupMenuItem.Icon as Path).Fill= Utils.FindColorInResource("color_primary") as Brush;
                            }
                            projectMoveSaveList.RemoveAt(i);
                            i--;
                        }
                    }
                    // A group with no open projects is left out of the menu.
                    if (groupMenuItem.Items.Count!=0)
                    {
                        TaskDetailMoveContextMenu.Items.Add(groupMenuItem);
                    }
                }
                else
                {
                    // An ungrouped project becomes a top-level item with the same shared-list icon
                    // and highlight rules as projects inside groups.
                    var projectMoveItem = new MenuItem()
                    {
                        MinWidth = 210,
                        Header = new TextBlock()
                        { 
                            Text = item.Name,
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        Template =
                                 Application.Current.FindResource("MenuItemItemControlTemplate")
                                     as ControlTemplate,
                        Height = 36,
                        Foreground = Utils.FindColorInResource("text_foreground_primary") as Brush,
                        Tag = item.id,
                        TabIndex = item._Id,
                        Icon = new Path()
                        {
                            UseLayoutRounding = true,
                            Data = item.userCount > 1 ? (Application.Current.FindResource("ic_svg_path_share_list") as Path).Data : (Application.Current.FindResource("ic_svg_path_normal_list") as Path).Data,
                            Stretch = Stretch.Uniform,
                            Width = 16,
                            Height = 16,
                            Fill = item.id == projectId ? Utils.FindColorInResource("color_primary") as Brush : Utils.FindColorInResource("text_foreground_primary") as Brush,
                        }
                    };
                    projectMoveItem.Click += ProjectItemMenu_Click;
                    TaskDetailMoveContextMenu.Items.Add(projectMoveItem);
                    if (item.id == projectId)
                    {
                        projectMoveItem.Foreground = Utils.FindColorInResource("color_primary") as Brush;
                    }
                }
            }
        }


    }
}
