/*
 * Contracts for pooled game objects, players, points, particle effects and powers, plus
 * single-method listener interfaces for events such as dashing, being eaten, invisibility and
 * ticks. IPooled builds on IPositioned with an id, an active flag, access to the Unity transform
 * and game object, and PoolReset. IPlayer, IPoint and IParticleSystem all extend IPooled, so code
 * written against IPooled can handle each of them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Common
{
    public interface IPositioned
    {
        Vector2 position { get; set; }
    }

    /// <summary>
    /// transform and gameObject match properties every Unity Component already has, so a
    /// MonoBehaviour implementer satisfies them without extra code.
    /// </summary>
    public interface IPooled : IPositioned
    {
        uint id { get; set; }
        bool active { get; set; }

        Transform transform { get; }

        GameObject gameObject { get; }

        void PoolReset();
    }

    /// <summary>
    /// Exposes a settable list of T, so a message type can carry a variable number of entries.
    /// </summary>
    public interface IListMessage<T>
    {
        List<T> data { get; set; }
    }

    public interface IPlayerEatenListener
    {
        void OnEaten(Vector2 position, EatenType eatenType);
    }

    public interface IOptionsUpdateListener
    {
        void OnOptionsUpdate();
    }

    public interface IDashListener
    {
        void OnDash(bool dash);
    }

    public interface IFixedTickListener
    {
        void FixedTick();
    }

    /// <summary>
    /// rotation is a single byte (0 to 255) and points a ushort (0 to 65535), the same types
    /// PlayerUpdateData uses for those fields.
    /// </summary>
    public interface IPlayer : IPooled
    {
        int sendRate { get; }
        PlayerSyncComponent sync {get;}

        Rect viewRect { get; }

        byte playerId { get; set; }
        float speed { get; set; }
        byte rotation { get; set; }

        bool isLocal { get; set; }

        ushort points { get; set; }

        byte level { get; }

        float lastUpdate { get; set; }

        float lastDash { get; set; }

        bool isDead { get; }

        bool connected { get; set; }

        string playerName { get; set; }
        Color playerColor { get; set; }

        bool isBot { get; set; }
        SkinType skinType { get; }
        ushort killCount { get; set; }

        DashMode dashMode { get; set; }
        
        void SetIsDead();
        void SetSkin(SkinType type);
        void ToggleCrown(bool enabled);
        PlayerPowers powers {get;}
        
        void Eaten(Vector2 deathPos, EatenType eatenType);
        void OnDash(bool dash);

        void Tick();
        void FixedTick();
    }

    public interface IPoint : IPooled
    {
        PointType type { get; }
        ushort points { get; set; }

        bool deactivating { get; set; }
    }

    public interface IParticleSystem : IPooled
    {
        float duration { get; }

        void Play();
    }

    public interface ITickListener
    {
        void Tick();
    }

    public interface IPlayerInvulnerableListener
    {
        void SetInvulnerable(bool invulnerable);
    }

    public interface IPlayerInvisibleListener
    {
        void OnInvisibility(bool invisible);
    }

    public interface IPlayerDrunkListener
    {
        void ToggleDrunk(bool toggle);
    }

    public interface IOnEnableListener
    {
        void OnEnable();
    }

    public interface IOnToggleCrownListener
    {
        void OnToggleCrown(bool enabled);
    }

    public interface IPower
    {
        PowerType type { get; }
        float duration { get; }
        float lifeLeft { get; }
        float startTime { get; set; }

        int stack { get; set; }


        void Initialize(float duration);
        void OnPickUp();
        void RestartTime();
        void Apply(IPlayer player);
        void Remove(IPlayer player);
    }
}
