namespace Common
{
    public sealed class SequencedClientPackMessage : ClientPackMessage
    {
        public SequencedClientPackMessage()
            : base( MessageType.SequencedClientPack )
        { }

        public uint id { get; set; }

        /// <summary>
        /// Sent on the plain Unreliable channel, not UnreliableSequenced.
        /// </summary>
        public override ChannelType channel { get { return ChannelType.Unreliable; } }
    }
}
