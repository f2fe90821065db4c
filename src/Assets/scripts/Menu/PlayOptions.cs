/*
 * Serializable bundle of the menu settings and server address, copied by value; ToString lists
 * every field, for example for logging.
 */
using System;

namespace Client.Menu
{
    [Serializable]
    public struct PlayOptions
    {
        public override string ToString() { return $"PlayOptions: hexNameString = {hexNameString}, showPlayerNames = {showPlayerNames}, highQualityGraphics = {highQualityGraphics}, showSpeedTrails = {showSpeedTrails}, springDashMode = {springDashMode}, serverIP = {serverIP}, serverPort = {serverPort}"; }

        public string hexNameString;
        public bool showPlayerNames;
        public bool highQualityGraphics;
        public bool showSpeedTrails;

        public string serverIP;
        public int serverPort;

        public bool springDashMode;
	}
}
