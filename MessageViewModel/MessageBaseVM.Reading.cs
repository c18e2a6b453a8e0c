using System.Threading.Tasks;

namespace LanvaNo.ViewModel
{
    /// <summary>
    /// What the message view asks of any message in the program's lists.
    /// </summary>
    public abstract partial class MessageBaseVM
    {
        /// <summary>Reads the message's body (again), decoded with the given charset or, when null, its own.</summary>
        public abstract Task LoadMailBodyAsync(string charsetName = null);
    }
}
