/*
 * Window extension methods that carry out mail actions picked from a custom menu or a view-source
 * command. RunCustomMailMenu holds a wait progress indicator open while it walks the selected
 * messages one at a time and sends each to a helper chosen by the menu's action. Most helpers
 * first call StartModalSession with a fixed key and do nothing when it returns false. Each move
 * goes through MoveMessageOrTrashAsync, which makes the message move itself with a flag saying
 * whether to go to trash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Xpf.Dialogs;
using JaldevoCore.Extensions;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.Circulation;
using JaldevoCore.Mvvm;
using LanvaNo.Types.Option;
using JaldevoCore.Utils;
using Ical.Net;
using LanvaNo.ViewModel.Calendar;
using Application = System.Windows.Application;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using Ical.Net.Serialization;
using System.IO;
using Ical.Net.DataTypes;
using Microsoft.Web.WebView2.Wpf;
using LanvaNo.ViewModel.Calendar.Field;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Project;
using JaldevoCore.Media;
using JaldevoCore.IO;

namespace LanvaNo.Windows.Mail {
    public static partial class MailWindowExtensions {
        public static async Task ShowViewSource(this Window window, MessageBaseVM messageVM) {
            // A false result from the folder picker ends the command before any file is written.
            if (!window.SelectFolder(out string path)) return;

            // The file name is the subject trimmed by TrimOverInvalidFileNameLength plus ".html",
            // placed in the chosen folder.
            await messageVM.CreateHTMLFile(System.IO.Path.Combine(path, $"{messageVM.Subject.TrimOverInvalidFileNameLength()}.html"));

            Util.OpenPath(path);
        }

        public static async Task RunCustomMailMenu(this Window owner, IReadOnlyList<MessageBaseVM> messages, CustomMailMenu menu) {
            // When Begin returns false, no message is processed and End is not called.
            if (owner.waitprogress().Begin()) {
                try {
                // Messages are awaited in turn, so an exception stops the rest of the list.
                foreach (var message in messages) {
                    // Only MailMessageVM items are acted on; other message types are skipped.
                    if (message is not MailMessageVM mailMessageVM) continue;

                    switch (menu.Action) {
                        case CustomMailMenuType.MoveToTrash:
                            // Non-POP messages go through TryMoveMessageAsync, which picks the trash
                            // flag from the message's current folder instead of always passing
                            // true.
                            if(mailMessageVM.FolderType != MailFolderType.Pop) {
                                await owner.TryMoveMessageAsync(mailMessageVM);
                            } else {
                                await owner.MoveMessageOrTrashAsync(mailMessageVM, true);
                            }
                            break;
                        case CustomMailMenuType.MoveTo:
                            await owner.MoveMessageOrTrashAsync(mailMessageVM, false);
                            break;
                        case CustomMailMenuType.MoveToProject:
                            // Messages with no linked project are left untouched.
                            if (message.LinkedProject is null) break;

                            var parents = message.LinkedProject.ParentsInDepthOrder;
                            // The list holds the message first, then its linked project's parents
                            // in depth order, and is moved into the menu's own project.
                            var parens = new List<ProjectMessageVM> { mailMessageVM };
                            parens.AddRange(parents);

                            await menu.Parameters.Project.MoveMessage(parens);
                            break;
                        case CustomMailMenuType.ProjectWorkFronMail:
                            // The returned bool is not checked, so a refused modal session is
                            // silently skipped.
                            await owner.RemoveProjectMessageAsync(mailMessageVM);
                            break;
                        case CustomMailMenuType.ProjectState:
                            await owner.CreateProjectState(message.LinkedProject);
                            break;
                        default:
                            break;
                    }
                }
                } finally {
                // End is reached after every message has been awaited, or when an action throws.
                owner.waitprogress().End();
                }
            }
        }

        private static async Task<bool> RemoveProjectMessageAsync(this Window window, ProjectMessageVM projectMessage) {
            // A false modal-session result returns false before the parent list is read.
            if (!window.StartModalSession($"Project_CreateProject")) return false;
            var parents = projectMessage.ParentsInDepthOrder;
            // An empty parent list throws, which ends RunCustomMailMenu's loop after End runs.
            if (parents.Count == 0) throw new Exception($"not exist project.");

            // The message is moved back into the project linked from its first parent.
            var project = parents.First().LinkedProject;

            List<ProjectMessageVM> ins = new();
            ins.Add(projectMessage);

            await project.MoveMessage(ins);

            return true;
        }

        private static async Task<bool> HandleCirculationMessageAsync(this Window window, CirculationMessageVM circulationMessage) {
            // The task is created through the Circulation service of the message's own account.
            if (!window.StartModalSession($"Circulation_CreateTask")) return false;

            await circulationMessage.Account.Circulation.CreateTask(circulationMessage);

            return true;
        }

        private static async Task<bool> TryMoveMessageAsync(this Window window, MailMessageVM mailMessageVM) {
            if (mailMessageVM.FolderType == MailFolderType.Trash) {
                // Messages in Trash need this extra session before the move, so two sessions open
                // in sequence on that path.
                if (!window.StartModalSession($"Mail_ProceedRemoveMessage")) return false;

                await window.MoveMessageOrTrashAsync(mailMessageVM, false);
            } else if (mailMessageVM.FolderType == MailFolderType.Junk) {
                await window.MoveMessageOrTrashAsync(mailMessageVM, false);
            } else {
                // Any folder other than Trash or Junk sends the message to trash.
                await window.MoveMessageOrTrashAsync(mailMessageVM, true);
            }
            return true;
        }

        private static async Task MoveMessageOrTrashAsync(this Window window, MailMessageVM mailMessageVM, bool moveToTrashIfExists) {
            // A false result returns without moving, and the caller cannot tell this from a
            // completed move.
            if (!window.StartModalSession($"Mail_ProceedMoveToMessage")) return;
            
            await mailMessageVM.MoveTo(moveToTrashIfExists);
        }
    }
}
