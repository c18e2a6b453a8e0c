namespace LanvaNo.Web.Apps.Schedule
{
    /// <summary>
    /// 表達行事曆事件編輯時的模式，這會對事件編輯視窗的外觀產生影響。
    /// </summary>
    internal enum ScheduleEditMode
    {
        /// <summary>
        /// 建立新的行程事件
        /// </summary>
        Create,
        /// <summary>
        /// 可編輯的事件
        /// </summary>
        Edit,
        /// <summary>
        /// 不可編輯的事件
        /// </summary>
        Open,
        /// <summary>
        /// 複製新的行程事件
        /// </summary>
        Duplicate
    }
}
