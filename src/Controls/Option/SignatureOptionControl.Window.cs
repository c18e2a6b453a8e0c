using System.Threading.Tasks;

namespace LanvaNo.Controls.Option
{
    /// <summary>The signature page's save and reload, as the signature window calls them.</summary>
    public partial class SignatureOptionControl
    {
        /// <summary>Writes the editors' text into the signature that they show.</summary>
        public Task Save() => UpdatePrevSignatureContent();

        /// <summary>Shows the selected signature in the editors and the list again.</summary>
        public void Reload()
        {
            SetSignatureEditorContent();
            FocusSelectedSignature();
        }
    }
}
