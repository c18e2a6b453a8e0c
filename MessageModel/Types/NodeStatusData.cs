namespace LanvaNo.Types
{
    /// <summary>
    /// A mail account's connection status with the message of the error that set it.
    /// </summary>
    public class NodeStatusData
    {
        public NodeStatus Status { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>Whether the account reaches its servers.</summary>
        public bool IsConnected => Status == NodeStatus.None;
    }
}
