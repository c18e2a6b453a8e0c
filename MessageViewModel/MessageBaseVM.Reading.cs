using System.Threading.Tasks;

namespace LanvaNo.ViewModel
{
    /// <summary>
    /// What the message view asks of any message in the program's lists.
    /// </summary>
    public abstract partial class MessageBaseVM
    {
        /// <summary>
        /// Reads the message's body (again), decoded with the given charset or, when null, its
        /// own. A message kept only in the program has nothing to read.
        /// </summary>
        public virtual Task LoadMailBodyAsync(string charsetName = null) => Task.CompletedTask;
    }
}
