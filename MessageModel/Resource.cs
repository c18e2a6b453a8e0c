namespace LanvaNo
{
    /// <summary>The program's messages, read from the language table by their names.</summary>
    public static class Resource
    {
        public static string Warning_InvalidProjectName => Multilingual.GetMLACode(nameof(Warning_InvalidProjectName));

        public static string Message_Project_ProjectAlarmCommentCannotEdit => Multilingual.GetMLACode(nameof(Message_Project_ProjectAlarmCommentCannotEdit));

        public static string Msg_Project_Comment_No_Text => Multilingual.GetMLACode(nameof(Msg_Project_Comment_No_Text));
    }
}
