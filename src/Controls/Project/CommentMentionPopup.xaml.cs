/*
 * Shows a member-suggestion popup while the user types an @mention in an attached TextBox, and
 * inserts the chosen member's name. Attach subscribes to the box's text and selection changes,
 * which rerun UpdateCandidates to filter Members by the word before the caret. HandleKeyDown and
 * mouse clicks on the list both end in Pick, which rewrites the typed mention and records the
 * member. mentionStartIndex, set by UpdateCandidates and read by Pick, links the two steps.
 */
using LanvaNo.Types.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LanvaNo.Controls.Project
{
    public partial class CommentMentionPopup : UserControl
    {
        private TextBox? textBox;
        private List<MentionMember> members = [];
        /// <summary>
        /// Matches an "@" at the start or after whitespace, then letters, digits, "_" or "-"
        /// running up to the end of the text before the caret; group 2 is the typed keyword.
        /// </summary>
        private static readonly Regex MentionKeywordRegex = new(@"(^|\s)@([\p{L}\p{N}_\-]*)$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public List<MentionMember> Members => members;

        public List<MentionMember> PickedMembers { get; } = [];

        /// <summary>
        /// Position of the "@" of the current mention; stays -1 until a mention has matched.
        /// </summary>
        private int mentionStartIndex = -1;

        public CommentMentionPopup()
        {
            InitializeComponent();
        }

        public void Attach(TextBox targetTextBox)
        {
            // Attaching the same box again returns here, so its handlers are not added twice.
            if (ReferenceEquals(textBox, targetTextBox))
                return;

            textBox = targetTextBox;
            pMention.PlacementTarget = textBox;
            textBox.TextChanged += (s, e) => { UpdateCandidates(); };
            textBox.SelectionChanged += (s, e) => { UpdateCandidates(); };
        }

        /// <summary>
        /// Returns true when the key was used by the open popup, so the caller can mark it handled.
        /// </summary>
        public bool HandleKeyDown(Key key)
        {
            if (!pMention.IsOpen)
                return false;

            switch (key)
            {
                case Key.Down:
                    MoveSelection(1);
                    return true;
                case Key.Up:
                    MoveSelection(-1);
                    return true;
                case Key.Tab:
                case Key.Enter:
                    Pick(lbMember.SelectedItem as MentionMember);
                    return true;
                case Key.Escape:
                    pMention.IsOpen = false;
                    return true;
            }

            return false;
        }
        public void Reset()
        {
            PickedMembers.Clear();
            pMention.IsOpen = false;
        }

        private void UpdateCandidates()
        {
            if (textBox == null || !Members.Any() || textBox.SelectionLength > 0)
            {
                pMention.IsOpen = false;
                return;
            }

            var match = MentionKeywordRegex.Match(textBox.Text.Substring(0, textBox.CaretIndex));
            if (!match.Success)
            {
                pMention.IsOpen = false;
                return;
            }

            // A bare "@" gives an empty keyword, which IndexOf finds at 0 in every name, so all
            // members are listed.
            var keyword = match.Groups[2].Value;
            var candidates = Members.Where(x =>
                x.Name.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0 ||
                x.Id.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0).ToList();

            if (!candidates.Any())
            {
                pMention.IsOpen = false;
                return;
            }

            // The "@" sits one character before the keyword: in "hi @al" the keyword starts at 4,
            // so the mention starts at 3.
            mentionStartIndex = match.Groups[2].Index - 1;
            lbMember.ItemsSource = candidates;
            pMention.PlacementRectangle = textBox.GetRectFromCharacterIndex(mentionStartIndex);
            pMention.IsOpen = true;
            lbMember.SelectedIndex = 0;
        }

        private void MoveSelection(int delta)
        {
            var count = lbMember.Items.Count;
            // Wraps around the list: with 3 items, index 2 plus 1 gives 0, and index 0 minus 1
            // gives 2.
            lbMember.SelectedIndex = (lbMember.SelectedIndex + delta + count) % count;
            lbMember.ScrollIntoView(lbMember.SelectedItem);
        }

        private void Pick(MentionMember? member)
        {
            pMention.IsOpen = false;

            if (member == null || mentionStartIndex < 0)
                return;

            var insertText = $"@{member.Name} ";
            var end = textBox!.CaretIndex;
            // Replaces the text from the "@" to the caret: "hi @al" with the caret at 6 becomes
            // "hi @Alice ", and the caret moves to 10.
            textBox.Select(mentionStartIndex, end - mentionStartIndex);
            textBox.SelectedText = insertText;
            textBox.CaretIndex = mentionStartIndex + insertText.Length;
            textBox.Focus();

            // Members are matched by Id, so picking the same person twice records them once.
            if (!PickedMembers.Any(x => x.Id == member.Id))
                PickedMembers.Add(member);
        }

        private void LbMember_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is not FrameworkElement element)
                return;

            // The clicked element's DataContext is the list item under the pointer.
            if (element.DataContext is not MentionMember member)
                return;

            Pick(member);
        }
    }
}
