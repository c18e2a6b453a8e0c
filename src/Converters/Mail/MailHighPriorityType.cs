using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace LanvaNo.Converters.Mail
{
    /// <summary>How the mail list marks a message's priority.</summary>
    public enum MailHighPriorityType
    {
        AlwayNormal,
        AlwayHigh,
        AlwayLow,
    }
}
