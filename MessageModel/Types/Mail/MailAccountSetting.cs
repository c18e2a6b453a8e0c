namespace LanvaNo.Types.Mail
{
    /// <summary>A server that the register window offers to pick: host, SSL mode and port.</summary>
    public class MailAccountSetting
    {
        public string Server { get; set; }

        public int EncryptType { get; set; }

        public int Port { get; set; }

        public override string ToString() => $"{Server}:{Port}";
    }
}
