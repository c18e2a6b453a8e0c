using System;
using LanvaNo.Types.Circulation;

namespace LanvaNo.ViewModel.Circulation
{
    /// <summary>The mail that a circulation sent to one member, with its result.</summary>
    public partial class CirculationMessageVM : MessageBaseVM
    {
        public CirculationMessageVM(Types.Circulation.Circulation circulation, CirculationSendData sendData)
        {
            Circulation = circulation;
            SendData = sendData;
        }

        public Types.Circulation.Circulation Circulation { get; }

        public CirculationSendData SendData { get; }

        public string From => Circulation.From;

        public string To => SendData.Email;

        public string Subject => Circulation.Subject;

        public string Body => Circulation.Body;

        public DateTime SentAt => SendData.SentAt;
    }
}
