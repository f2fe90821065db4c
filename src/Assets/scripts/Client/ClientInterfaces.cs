/*
 * Client callbacks for a skin change and for warping to a destination.
 */
namespace Client
{
    public interface ISkinUpdateListener
    {
        void OnSkinUpdate(Common.SkinType type);
    }

    public interface IWarpListener
    {
        void OnWarp(UnityEngine.Vector2 destination);
    }
}
