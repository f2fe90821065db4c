/*
 * Shared enums for skins, point kinds, particle effects, eaten causes, dash modes, network message
 * kinds, channels and power kinds. Every enum here except ParticleSystemType and ChannelType is
 * byte-backed, so each value is stored in one byte and at most 256 members fit.
 */
namespace Common
{
    /// <summary>
    /// Members are numbered by position from 0, so inserting or reordering entries changes the byte
    /// value of every later skin.
    /// </summary>
    public enum SkinType : byte
    {
        Default,
        Denmark,
        USA,
        France,
        Belgium,
        Netherlands,
        Spain,
        Germany,
        England,
        Italy,
        Poland,
        Russia,
        Scotland,
        Sweden,
        Ukraine,
        Egypt,
        Turkey,
        Brazil,
        Canada,
        China,
        Mexico,
        Romania,
        Greece,
        Lithuania,
        Estonia,
        Norway,
        United_Europe,
        Switzerland,
        Austria,
        Latvia,
        Czech_Republic,
        Bulgaria,
        Slovenia,
        Argentina,
        Serbia,
        Slovakia,
        Croatia,
        Hungary,
        Uruguay,
        Peru,
        Chile,
        Venezuela,
        Bolivia,
        Colombia,
        Ecuador,
        Paraguay,
        India,
        Finland,
        Ireland,
        Portugal,
        Belarus,
        Morocco
    }

    /// <summary>
    /// The Death sizes are chosen by ServerPointManager.GetPointType from the remaining point
    /// total.
    /// </summary>
    public enum PointType : byte
    {
        Basic,
        DeathBasic,
        DeathTiny,
        DeathSmall,
        DeathMedium,
        DeathLarge,
        DeathHuge
    }

    public enum ParticleSystemType
    {
        DashTrail,
        PointSplash,
        DeathSplash,
        Bounce
    }

    public enum EatenType : byte
    {
        Player,
        Obstacle,
        Map
    }

    public enum DashMode : byte
    {
        Default,
        SpringDash,
    }

    /// <summary>
    /// Numbering starts at 1, so a zero byte matches no message type, and each later member takes
    /// the next value: PlayerConnect is 2 and SequencedClientPack is 25.
    /// </summary>
    public enum MessageType : byte
    {
        Timestamp = 1,
        PlayerConnect,
        ObserverStart,
        PlayerStart,
        PowerUpdate,
        PointUpdate,
        PlayerUpdate,
        PowerEaten,
        PlayerStartDash,
        PlayerStopDash,
        HighestScoreUpdate,
        ScoreboardUpdate,
        MinimapUpdate,
        PlayerEaten,
        PlayerDisconnectPack,
        ServerShutdown,
        PlayerName,
        PlayerDisconnect,
        PlayerRotation,
        PlayerMouseDown,
        PlayerMouseUp,
        ObserverConnect,
        ObserverMove,
        ClientPack,
        SequencedClientPack,
    }

    /// <summary>
    /// Values are set explicitly from 1 to 5, so their numbers stay fixed even if the members are
    /// reordered.
    /// </summary>
    public enum ChannelType
    {
        Reliable = 1,
        ReliableSequenced = 2,
        Unreliable = 3,
        UnreliableSequenced = 4,
        StateUpdate = 5
    }

    /// <summary>
    /// Numbered from 0 by position, so only appending at the end keeps existing values stable.
    /// </summary>
    public enum PowerType : byte
    {
        SpeedUp,
        SpeedDown,
        SizeUp,
        SizeDown,
        PointBoost,
        PointSlow,
        Drunk,
        Invulnerability,
        Invisibility,
        Spinning,
        ReverseControls,
        Teleport,
        Random,
        Ghost
    }
}
