namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// 搜尋範圍快速選項
    /// </summary>
    public enum SearchDateShortcut
    {
        /// <summary>
        /// Custom has no fixed range; the other members name a fixed span.
        /// </summary>
        All,            // 全部
        Week,           // 一週
        TwoWeeks,       // 二週
        Month,          // 一個月
        ThreeMonths,    // 三個月
        SixMonths,      // 半年
        Year,           // 一年
        Custom          // 自訂
    }
}
