/*
 * Client enums naming the mobile input schemes and the kinds of prefab used.
 */
namespace Client
{
    public enum MobileInputType
    {
        DirectionPointer,
        Touch
    }

    public enum PrefabType
    {
        LocalPlayer,
        RemotePlayer,
        BasicPoint,
        DeathPoint,
        PlayerCamera
    }
}
