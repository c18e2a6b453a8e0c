/*
 * Picks a brush for an invitation response. It compares the value's text with three response names
 * and hands back a shared WPF brush. The binding is one-way only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Schedule;

namespace LanvaNo.Converters.Mail
{
    /// <summary>An invitation's response to its colour: accepted green, tentative orange, declined red, else grey.</summary>
    public class ScheduleResponseColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gives null here and falls to grey. Matching is exact and
            // case-sensitive, so an enum member or a string with the same name both match, but
            // "accepted" gives grey.
            switch (value?.ToString())
            {
                case "Accepted":
                    return Brushes.Green;
                case "Tentative":
                    return Brushes.Orange;
                case "Declined":
                    return Brushes.Red;
                default:
                    return Brushes.Gray;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Editing through this binding is not possible; writing back always throws
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
