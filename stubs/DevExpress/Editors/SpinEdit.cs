// Stand-in for DevExpress WPF: a number editor with up/down buttons (and the arrow keys) that
// step the value by one within MinValue..MaxValue; typed text is read as a number.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;

namespace DevExpress.Xpf.Editors
{
    public class SpinEdit : ButtonEdit
    {
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            nameof(MinValue), typeof(decimal?), typeof(SpinEdit));

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            nameof(MaxValue), typeof(decimal?), typeof(SpinEdit));

        public static readonly DependencyProperty IsFloatValueProperty = DependencyProperty.Register(
            nameof(IsFloatValue), typeof(bool), typeof(SpinEdit), new PropertyMetadata(true));

        public SpinEdit()
        {
            RebuildButtons();
        }

        public decimal? MinValue
        {
            get => (decimal?)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        public decimal? MaxValue
        {
            get => (decimal?)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        /// <summary>False keeps the value a whole number.</summary>
        public bool IsFloatValue
        {
            get => (bool)GetValue(IsFloatValueProperty);
            set => SetValue(IsFloatValueProperty, value);
        }

        private protected override IEnumerable<ButtonInfo> CreateDefaultButtons()
        {
            var up = new ButtonInfo { GlyphKind = GlyphKind.Up };
            // The buttons and arrow keys always step by exactly one. DevExpress SpinEdit steps by
            // its Increment property, which this stub lacks.
            up.Click += (s, e) => Spin(1);
            var down = new ButtonInfo { GlyphKind = GlyphKind.Down };
            down.Click += (s, e) => Spin(-1);
            return new[] { up, down };
        }

        protected override void OnDisplayTextChanged(string displayText)
        {
            if (decimal.TryParse(displayText, NumberStyles.Number, CultureInfo.CurrentCulture, out var number))
                EditValue = Convert(Clamp(number), EditValue);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Handled || (e.Key != Key.Up && e.Key != Key.Down))
                return;
            Spin(e.Key == Key.Up ? 1 : -1);
            e.Handled = true;
        }

        private void Spin(int step)
        {
            if (IsReadOnly)
                return;
            decimal current = EditValue == null ? MinValue ?? 0 : System.Convert.ToDecimal(EditValue, CultureInfo.CurrentCulture);
            EditValue = Convert(Clamp(current + step), EditValue);
        }

        private decimal Clamp(decimal value)
        {
            if (!IsFloatValue)
                value = Math.Round(value);
            if (MinValue.HasValue && value < MinValue.Value)
                value = MinValue.Value;
            if (MaxValue.HasValue && value > MaxValue.Value)
                value = MaxValue.Value;
            return value;
        }

        /// <summary>Keeps the numeric type the value already had (int stays int); decimal otherwise.</summary>
        private static object Convert(decimal value, object previous) =>
            previous is IConvertible && !(previous is string)
                ? System.Convert.ChangeType(value, previous.GetType(), CultureInfo.CurrentCulture)
                : value;
    }
}
