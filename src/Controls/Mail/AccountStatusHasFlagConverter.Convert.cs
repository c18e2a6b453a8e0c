/*
 * Turns an account's NodeStatus into a boolean for binding: true when it holds the flag given as
 * the parameter, which may be a NodeStatus or its name as text.
 */
using LanvaNo.Types;
using System;
using System.Globalization;

namespace LanvaNo.Controls.Mail
{
    public partial class AccountStatusHasFlagConverter
    {
        /// <summary>Whether the account's status (a NodeStatus) holds the flag given as the parameter.</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other value, or no parameter, shows as false.
            if (value is not NodeStatus status || parameter == null)
                return false;
            var flag = parameter is NodeStatus given ? given : (NodeStatus)Enum.Parse(typeof(NodeStatus), parameter.ToString());
            // None is compared exactly, since HasFlag(None) is true for every status.
            return flag == NodeStatus.None ? status == NodeStatus.None : status.HasFlag(flag);
        }
    }
}
