/*
 * Gives the tooltip text for the same multi-binding layout that ProjectShareImageConverter uses: a
 * ProjectItem at index 0, a sign-in flag at index 2 and the user id at index 3. Its branches match
 * that converter case by case, so the icon and its tooltip stay consistent only while the two are
 * kept in step.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using LanvaNo.Types.Project;
using LanvaNo.Transaction.Project;

namespace LanvaNo.Converters.Project
{
    public class ProjectShareImageTooltipConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var project = (object)values[0] as ProjectItem;
            var userId = values[3] as string;

            // Missing or mistyped inputs give null before the bool unboxing below can throw.
            if (project == null || userId == null || !(values[2] is bool))
                return null;

            bool isSignIn = (bool)values[2];

            // Invited and Receiver share one fixed text, Sender has another, and any other status
            // gives null.
            switch (project.SharingStatus())
            {
                case SharingStatus.Shared:
                    {
                        return ResolveShareTooltip(project, userId, isSignIn);
                    }
                case SharingStatus.Invited:
                case SharingStatus.Receiver:
                    {
                        return "수신된 공유 프로젝트";

                    }
                case SharingStatus.Sender:
                    {
                        return "공유 중인 프로젝트";
                    }

                default:
                    return null;
            }
        }

        /// <summary>
        /// Uses the same test as the image converter: signed in, the owner by case-insensitive id,
        /// and shared with that user. This case returns fixed literal text, and every other shared
        /// case returns text loaded from the string resources.
        /// </summary>
        private static string ResolveShareTooltip(ProjectItem project, string userId, bool isSignIn)
        {
            bool isSharedWithUser = project.IsSharedWith(userId);
            bool isOwner = string.Equals(project.Owner().UserId(), userId, StringComparison.OrdinalIgnoreCase);

            if (isSignIn && isOwner && isSharedWithUser)
            {
                return "프로젝트 공유 중";
            }

            return StringResourceLoader.GetString(13899);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
