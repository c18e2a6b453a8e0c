/*
 * Picks the sharing icon for a project row in a multi-binding. Convert reads the ProjectItem at
 * index 0, a sign-in flag at index 2 and the current user id at index 3, so the binding needs at
 * least four values. It then branches on the project's sharing status, and for a shared project it
 * defers to ResolveShareImage. Every image is requested at the same square size, read from one
 * numbered constant.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using LanvaNo.Types.Project;
using LanvaNo.Transaction.Project;

namespace LanvaNo.Converters.Project
{
    public class ProjectShareImageConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var project = (object)values[0] as ProjectItem;
            var userId = values[3] as string;

            // A value at index 2 that is not a bool is rejected here, before the unboxing cast
            // below, which would otherwise throw.
            if (project == null || userId == null || !(values[2] is bool))
                return null;

            bool isSignIn = (bool)values[2];

            switch (project.SharingStatus())
            {
                case SharingStatus.Shared:
                    {
                        return ResolveShareImage(project, userId, isSignIn);
                    }
                case SharingStatus.Invited:
                // Invited and Receiver projects both show the same receiver image.
                case SharingStatus.Receiver:
                    {
                        return NamedImages.LoadImage("ReceiverProjectShareImage", new Size(ConstantProvider.GetDouble(57), ConstantProvider.GetDouble(57)));

                    }
                case SharingStatus.Sender:
                    {
                        // Sender projects get a tinted image, coloured from the "PrimaryDarken08"
                        // resource and given text fetched from the string resources.
                        return NamedImages.LoadTintedImage("SenderProjectShareImage", new Size(ConstantProvider.GetDouble(57), ConstantProvider.GetDouble(57)), (Color)BrushResolver.Resolve("PrimaryDarken08", null), StringResourceLoader.GetString(12709));
                    }

                // Any other status, including None, gives no image.
                default:
                    return null;
            }
        }

        /// <summary>
        /// The primary image appears only when the user is signed in, owns the project (the ids are
        /// compared ignoring case) and the project reports being shared with that user. Every other
        /// shared case uses an image whose name comes from the string resources.
        /// </summary>
        private static ImageSource ResolveShareImage(ProjectItem project, string userId, bool isSignIn)
        {
            bool isSharedWithUser = project.IsSharedWith(userId);
            bool isOwner = string.Equals(project.Owner().UserId(), userId, StringComparison.OrdinalIgnoreCase);

            if (isSignIn && isOwner && isSharedWithUser)
            {
                return NamedImages.LoadImage("PrimaryProjectShareImage", new Size(ConstantProvider.GetDouble(57), ConstantProvider.GetDouble(57)));
            }

            return NamedImages.LoadImage(StringResourceLoader.GetString(12559), new Size(ConstantProvider.GetDouble(57), ConstantProvider.GetDouble(57)));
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
