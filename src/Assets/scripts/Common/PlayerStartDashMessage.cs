/*
 * Packable message with only a player id; Clone pulls a pooled instance with the same id.
 */
namespace Common
{
    public sealed class PlayerStartDashMessage : PlayerIdMessageBase
    {
        public PlayerStartDashMessage()
            : base( MessageType.PlayerStartDash )
        { }

        public override sealed PackedDataMessage Clone()
        {
            return MessagePool.Get<PlayerStartDashMessage>( playerId );
        }
    }
}
