/*
 * A server-side connection key made of a socket id and two further ids. When webGlId is non-zero
 * it is reported in place of otherId. Equality and hashing use all three ids.
 */
namespace Server
{
    public struct ConnectionInfo
    {
        public int socketId;
        public int webGlId;
        public int otherId;

        public ConnectionInfo(int socketId)
        {
            this.socketId = socketId;
            webGlId = 0;
            otherId = 0;
        }

        public int connectionId
        {
            // webGlId 0 with otherId 7 gives 7; webGlId 3 gives 3, whatever otherId is.
            get { return webGlId != 0 ? webGlId : otherId; }
        }

        public static bool operator ==(ConnectionInfo a, ConnectionInfo b)
        {
            return a.socketId == b.socketId && a.webGlId == b.webGlId && a.otherId == b.otherId;
        }

        public static bool operator !=(ConnectionInfo a, ConnectionInfo b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(socketId, webGlId, otherId);
        }

        public override string ToString()
        {
            return "socket " + socketId + ", connection " + connectionId;
        }
    }
}
