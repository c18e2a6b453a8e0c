/*
 * Maps a NodeStatusData from the account settings to one of three outputs, chosen by the binding's
 * target type: an icon, a tooltip string, or a Visibility. NodeStatus is treated as bit flags.
 * ReceiveServerSetting and AccountSetting count as account setting errors, and None means every
 * check passed. Any other input or target type yields null.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using LanvaNo.Types;

namespace LanvaNo.Converters.Option {
    public class AccountStatusConverter : MarkupExtension, IValueConverter {
        // 설정의 계정 상태 값을 화면에 표시하기 위한 컨버터
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is LanvaNo.Types.NodeStatusData status) {
                // An Image.Source binding asks for ImageSource, while a ToolTip binding asks for
                // object, which is how the tooltip branch is picked.
                if (targetType == typeof(ImageSource)) {
                    return this.BuildImageSource(status);
                }
                if (targetType == typeof(object)) {
                    return this.BuildTooltip(status);
                }
                if (targetType == typeof(Visibility)) {
                    return this.HasAccountSettingError(status.Status) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            return null;
        }

        private ImageSource BuildImageSource(LanvaNo.Types.NodeStatusData statusData) {
            if (this.HasAccountSettingError(statusData.Status)) {
                return IconHelper.FindIconSvg("ErrorCircled", null);
            }

            // Flags that are set but are not account errors, such as ServerAccess alone, get no
            // icon at all.
            if (statusData.Status != Types.NodeStatus.None) {
                return null;
            }

            return IconHelper.FindIconSvg("Check", null);
        }

        private bool HasAccountSettingError(Types.NodeStatus status) {
            // Masks with both error flags, so ReceiveServerSetting combined with SmtpSetting still
            // gives a nonzero result and counts as an error.
            return (status & (Types.NodeStatus.ReceiveServerSetting | Types.NodeStatus.AccountSetting)) > 0;
        }

        private string BuildTooltip(LanvaNo.Types.NodeStatusData statusData) {
            // Checked in priority order, so when several flags are set only the first match's
            // label is shown, followed by the stored error message.
            if (statusData.Status.HasFlag(NodeStatus.ServerAccess)) {
                return Mail.MailSettingsStrings.ServerAccess + " : " + statusData.ErrorMessage;
            }
            if (statusData.Status.HasFlag(NodeStatus.ReceiveServerSetting)) {
                return Mail.MailSettingsStrings.ReceiveServerSetting + " : " + statusData.ErrorMessage;
            }
            if (statusData.Status.HasFlag(NodeStatus.AccountSetting)) {
                return Mail.MailSettingsStrings.AccountSetting + " : " + statusData.ErrorMessage;
            }
            if (statusData.Status.HasFlag(NodeStatus.SmtpSetting)) {
                return Mail.MailSettingsStrings.SmtpSetting + " : " + statusData.ErrorMessage;
            }

            if (statusData.Status != Types.NodeStatus.None) {
                return null;
            }
            return Mail.MailSettingsStrings.AccountSettingCheck;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider) {
            return this;
        }
    }
}
