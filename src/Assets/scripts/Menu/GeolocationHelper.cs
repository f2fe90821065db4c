/*
 * Chooses a server by pinging each option's address on a coroutine that the given behaviour runs,
 * then checking the pings once per frame for up to two seconds of real time. In the first frame
 * where any ping has finished, the option with the lowest time is reported; on timeout the first
 * option is reported.
 */
using System;
using System.Collections;
using Common;
using UnityEngine;

namespace Client.Menu
{
    public static class GeolocationHelper
    {
        private const float _timeout = 2f;

        // Pings every option and calls back with the quickest that answers, or the first option if none answers in time.
        public static void GetBestServer(MonoBehaviour host, ServerAddress[] options, Action<ServerAddress> callback)
        {
            host.StartCoroutine(PingServers(options, callback));
        }

        private static IEnumerator PingServers(ServerAddress[] options, Action<ServerAddress> callback)
        {
            var pings = Array.ConvertAll(options, option => new Ping(option.serverIp));
            float end = Time.realtimeSinceStartup + _timeout;

            while (Time.realtimeSinceStartup < end)
            {
                int best = -1;
                for (int i = 0; i < pings.Length; i++)
                {
                    // A finished ping with a negative time is never compared, so it can never be
                    // chosen. Only pings already finished in this frame compete, so a faster one
                    // still pending can lose.
                    if (pings[i].isDone && pings[i].time >= 0 && (best < 0 || pings[i].time < pings[best].time)) best = i;
                }

                if (best >= 0)
                {
                    callback(options[best]);
                    yield break;
                }

                yield return null;
            }

            callback(options[0]);
        }
    }
}
