using MessageLauncher;

namespace LanvaNo
{
    public partial class App
    {
        /// <summary>The program's view models (the mail tab's, the projects'…), as the project windows reach them.</summary>
        public static ViewModelFactory GlobalVM => ViewModelFactory.GetInstance();
    }
}
