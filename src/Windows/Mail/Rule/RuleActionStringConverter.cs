/*
 * Turns a mail rule view model into a one-line summary of its actions for XAML bindings. Each
 * action becomes a phrase, and the phrases are joined by a conjunction string. A placeholder is
 * returned when no phrase is left. Deriving from MarkupExtension and returning itself lets the
 * converter be used inline in markup.
 */
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace LanvaNo.Windows.Mail.Rule
{
    public class RuleActionStringConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is MailRuleVM mailRuleVM)
            {
                var actions = new List<string>();

                foreach (var action in mailRuleVM.Actions)
                {
                    if (!IsActionEnabled(action.ActionType, mailRuleVM))
                        continue;

                        // Move and copy cancel each other out, and so do forward and redirect. If
                        // a rule has MarkAsRead, a move and a copy, both folder actions map to
                        // null and only the mark-as-read phrase remains. Any type not listed also
                        // maps to null.
                        var actionString = action.ActionType switch
                        {
                            RuleActionType.MarkAsRead => "标记为已读",
                            RuleActionType.MarkAsUnread => "标记为未读",

                            RuleActionType.MoveMessageToFolder => IsActionEnabled(RuleActionType.CopyMessageToFolder, mailRuleVM) ? null : "移动到" + action.Value,

                            RuleActionType.CopyMessageToFolder =>IsActionEnabled(RuleActionType.MoveMessageToFolder, mailRuleVM) ?null : "复制到" + action.Value,

                            RuleActionType.ForwardMessageToMail => IsActionEnabled(RuleActionType.RedirectMessageToMail, mailRuleVM) ? null : "转发给" + action.Value,

                            RuleActionType.RedirectMessageToMail => IsActionEnabled(RuleActionType.ForwardMessageToMail, mailRuleVM) ? null : "重定向到" + action.Value,

                            RuleActionType.DeleteMessage => "删除邮件",
                            RuleActionType.ReplyMessage=>"回复邮件",
                            RuleActionType.ApplyCategory =>"已分类",
                            _ => null
                    };
                    
                    // Null phrases from the suppressed pairs or unknown types are dropped, so they
                    // leave no empty slot between separators.
                    if(!string.IsNullOrEmpty(actionString))
                    actions.Add(actionString);
                }

                // An empty Actions list, or one where every phrase was dropped, falls through to
                // the placeholder.
                if (actions.Any())
                {
                    return string.Join("并且", actions);
                }
                else
                {
                    return "执行...";
                }
            }

            // Null or any value that is not a MailRuleVM yields an empty string.
            return string.Empty;
        }


        /// <summary>
        /// Builds a set of the rule's action types on each call and checks whether it contains the
        /// given type. Returns false when Actions is null.
        /// </summary>
        private bool IsActionEnabled(RuleActionType actionType, MailRuleVM  ruleVM)
        {
            // A rule may hold an action type more than once (a forward action per address).
            var actions = ruleVM.Actions?.Select(a=>a.ActionType).ToHashSet();
            
                if (actions != null)
                {
                    return actions.Contains(actionType);
                }

            
            return false;
        }



        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
