namespace LanvaNo.Controls
{
    public partial class EditContent
    {
        /// <summary>Takes the editor's changes into its undo history (after the caret was moved to the signature).</summary>
        public void Intergration() => _ = CommitHistory();
    }
}
