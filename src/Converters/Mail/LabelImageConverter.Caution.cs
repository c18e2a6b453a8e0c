using System.Windows.Media;

namespace LanvaNo.Converters.Mail
{
    public partial class LabelImageConverter
    {
        /// <summary>The untinted image of a label button that shows no label.</summary>
        public static ImageSource Caution => NamedImages.LoadImage("LabelTagImage", null);
    }
}
