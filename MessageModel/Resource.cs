namespace LanvaNo
{
    /// <summary>The program's messages, read from the language table by their names.</summary>
    public static class Resource
    {
        public static string Message_Project_ProjectAlarmCommentCannotEdit => Multilingual.GetMLACode(nameof(Message_Project_ProjectAlarmCommentCannotEdit));
    }
}
