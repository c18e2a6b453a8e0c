using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LanvaNo.Types.Option
{
    /// <summary>
    /// A menu of the user's own that runs a program on mails: the program's path and its
    /// arguments, where "{0}" stands for what the menu passes to the program.
    /// </summary>
    public class CustomMailMenu : INotifyPropertyChanged, ICloneable
    {
        private string name;
        private string programPath;
        private string arguments;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The menu's number, given when the menu is first saved; 0 until then.</summary>
        public int Id { get; set; }

        public string Name { get => name; set => Set(ref name, value); }

        public string ProgramPath { get => programPath; set => Set(ref programPath, value); }

        public string Arguments { get => arguments; set => Set(ref arguments, value); }

        /// <summary>A copy with the same values and no listeners.</summary>
        public object Clone()
        {
            return new CustomMailMenu { Id = Id, Name = Name, ProgramPath = ProgramPath, Arguments = Arguments };
        }

        private void Set(ref string field, string value, [CallerMemberName] string propertyName = null)
        {
            if (field == value)
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
