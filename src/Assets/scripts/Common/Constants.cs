using System;
using UnityEngine;

namespace Common
{
    public static class Constants
    {
        public const float floatingUshortMax = 65535f;
        /// <summary>
        /// 255 rotation units make a full turn, so 90 degrees becomes 63.75 and converts back to
        /// 90.
        /// </summary>
        public const float DegreeToRotation = 255f / 360f;
        public const float RotationToDegree = 360f / 255f;

        // The map is 100 x 100 around its centre; the minimap splits it into 3-unit cells.
        public const int mapRows = 34;
        /// <summary>
        /// 34 * 34 = 1156 cells; 34 rows of 3 units cover 102, just past the 100-unit width.
        /// </summary>
        public const int mapCellsCount = mapRows * mapRows;
        public static readonly Vector2 mapCenter = new Vector2(0f, 0f);
        public static readonly Vector2 mapTopLeft = new Vector2(-50f, 50f);
        public static readonly Rect mapBounds = new Rect(-50f, -50f, 100f, 100f);

        // host:port pairs from the ARENA_SERVERS environment variable, e.g. "127.0.0.1:9000,localhost:9001".
        public static readonly ServerAddress[] serverOptions = ReadServerOptions(Environment.GetEnvironmentVariable("ARENA_SERVERS"));

        private static ServerAddress[] ReadServerOptions(string setting)
        {
            if (string.IsNullOrWhiteSpace(setting))
            {
                // Used when the variable is unset, empty or only whitespace.
                setting = "127.0.0.1:8080";
            }

            // Entries may be separated by commas, semicolons or spaces; empty entries are dropped.
            var pairs = setting.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var options = new ServerAddress[pairs.Length];
            for (int i = 0; i < pairs.Length; i++)
            {
                // Splits at the last colon. An entry without a colon, or with a non-numeric port,
                // throws while this static field initializes.
                int colon = pairs[i].LastIndexOf(':');
                options[i] = new ServerAddress(pairs[i].Substring(0, colon), int.Parse(pairs[i].Substring(colon + 1)));
            }

            return options;
        }
    }

    public struct ServerAddress
    {
        public string serverIp;
        public int serverPort;

        public ServerAddress(string serverIp, int serverPort)
        {
            this.serverIp = serverIp;
            this.serverPort = serverPort;
        }
    }
}
