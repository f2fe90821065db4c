/*
 * Maps a MessageType tag read from the wire to the concrete class that decodes it, so
 * ClientPackMessage can ask MessagePool for an instance of the right type. Only the fourteen
 * listed tags are mapped; any other value, for example ClientPack, PlayerName or Timestamp, falls
 * to the default branch and throws.
 */
using System;

namespace Common
{
    public static class ClientMessageTypeMapper
    {
        public static Type FromMessageType( MessageType type )
        {
            switch ( type )
            {
                case MessageType.PlayerConnect:
                    return typeof( PlayerConnectMessage );

                case MessageType.PlayerUpdate:
                    return typeof( PlayerUpdateMessage );

                case MessageType.PlayerDisconnect:
                    return typeof( PlayerDisconnectMessage );

                case MessageType.PlayerDisconnectPack:
                    return typeof( PlayerDisconnectPackMessage );

                case MessageType.PlayerStart:
                    return typeof( PlayerStartMessage );

                case MessageType.PlayerEaten:
                    return typeof( PlayerEatenMessage );

                case MessageType.PlayerStartDash:
                    return typeof( PlayerStartDashMessage );

                case MessageType.PlayerStopDash:
                    return typeof( PlayerStopDashMessage );

                case MessageType.PointUpdate:
                    return typeof( PointUpdateMessage );

                case MessageType.PowerUpdate:
                    return typeof( PowerUpdateMessage );

                case MessageType.PowerEaten:
                    return typeof( PowerEatenMessage );

                case MessageType.ScoreboardUpdate:
                    return typeof( ScoreboardUpdateMessage );

                case MessageType.MinimapUpdate:
                    return typeof( MinimapUpdateMessage );

                case MessageType.HighestScoreUpdate:
                    return typeof( HighestScoreUpdateMessage );

                // An unmapped tag inside a pack aborts decoding of the whole pack, since
                // ClientPackMessage.Deserialize does not catch this exception.
                default:
                    throw new NotImplementedException( "The given MessageType (" + type +
                            ") has no mapping to a type of message" );
            }
        }
    }
}
