using System;

namespace LanvaNo.Types
{
    /// <summary>
    /// What is wrong with a mail account's connection; None when nothing is. Several faults can
    /// be set at once.
    /// </summary>
    [Flags]
    public enum NodeStatus
    {
        None = 0,
        ServerAccess = 1,
        ReceiveServerSetting = 2,
        AccountSetting = 4,
        SmtpSetting = 8,
        LoadFailed = 16,
        Timeout = 32,
    }
}
