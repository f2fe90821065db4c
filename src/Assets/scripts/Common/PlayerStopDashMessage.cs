/*
 * Packable message with only a player id; Clone pulls a pooled instance with the same id.
 */
namespace Common
{
    public sealed class PlayerStopDashMessage : PlayerIdMessageBase
    {
        public PlayerStopDashMessage()
            : base( MessageType.PlayerStopDash )
        { }

        public override sealed PackedDataMessage Clone()
        {
            return MessagePool.Get<PlayerStopDashMessage>( playerId );
        }
    }
}
