namespace LanvaNo.Windows.Project
{
    /// <summary>The project share window's texts, under the names it reads them by.</summary>
    internal static class StringResources
    {
        /// <summary>{0}: the project's name, {1}: the share link.</summary>
        public const string ProjectNotifyMessageShareViewerTitleFormat = "The project \"{0}\" is shared at:\n{1}";
        /// <summary>{0}: the project's name, {1}: the link line.</summary>
        public const string ProjectSharingRequestWindowMailFormat = "I share the project \"{0}\" with you.\n{1}";
        /// <summary>{0}: the share link.</summary>
        public const string ProjectShareWindow_Copy_LinkUrl = "Link: {0}";
        /// <summary>{0}: the project's name.</summary>
        public const string Project_Agent_ShareProject_Send_Email_Subject = "Shared project: {0}";
        public const string ProjectShareWindow_Stop_Sharing_Ask = "Stop sharing the project? Its users will no longer see it.";
        public const string ProjectShareWindow_Leave_Project_ShareViewer = "Leave the shared project?";
        public const string ProjectShareWindow_No_Selected_Unshare = "Select the users whose share ends.";
        public const string ProjectShareWindow_No_Selected_Transfer = "Select the user who takes the project over.";
        public const string ProjectShareWindow_No_Selected_Is_Single = "Select the users to invite.";

        /// <summary>The text as a format, filled with the arguments.</summary>
        public static string Format(this string format, params object[] args) => string.Format(format, args);
    }
}
