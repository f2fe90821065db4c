/*
 * General-purpose static extensions shared by client and server code. A process-wide server/client
 * flag is set from whichever network registers. The other helpers cover strings, in-place array
 * and list work, dictionary lookup with a fallback, and Unity sprite, particle and UI tweaks. The
 * fade helpers measure progress on Time.timeSinceLevelLoad, so callers pass a start time read from
 * that same clock and call them every frame until the alpha reaches its end value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Common
{
    public static class Helpers
    {
        /// <summary>
        /// Both flags stay false until the first Register; after it exactly one of them is true.
        /// </summary>
        public static bool isServer { get; private set; }

        public static bool isClient { get; private set; }

        // The side is the last network that woke (one runs per process; tests may run one after the other).
        public static void Register<T>(NetworkBase<T> network) where T : NetworkBase<T>
        {
            // Any network that is not a Server.ServerController, or a subclass of it, makes this
            // process a client.
            isServer = network is Server.ServerController;
            isClient = !isServer;
        }

        public static void DebugError(params string[] parts)
        {
            Debug.LogError(string.Concat(parts));
        }

        public static string Truncate(this string value, int maxLength)
        {
            // maxLength counts UTF-16 chars, not the UTF-8 bytes that GetByteSize counts: "héllo"
            // truncated to 3 gives "hél", which is 4 bytes. A negative maxLength makes Substring
            // throw.
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        // UTF-8 bytes of the string on the wire (its length byte not included).
        public static int GetByteSize(this string value)
        {
            return Encoding.UTF8.GetByteCount(value);
        }

        public static Color SetAlpha(this Color color, float alpha)
        {
            // Color is a struct, so only this copy changes; callers must use the returned value,
            // as SetRendererAlpha does.
            color.a = alpha;
            return color;
        }

        public static void Shuffle<T>(this T[] array)
        {
            // Fisher–Yates: Random.Range with ints excludes its maximum, so i + 1 lets j equal i,
            // and every order is equally likely; arrays of length 0 or 1 are left as they are.
            for (int i = array.Length - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T swap = array[i];
                array[i] = array[j];
                array[j] = swap;
            }
        }

        // Puts the item in the first empty slot.
        public static void Add<T>(this T[] array, T item) where T : class
        {
            // The first null slot takes the item; when no slot is null, the item is dropped
            // without notice.
            int index = Array.IndexOf(array, null);
            if (index >= 0)
            {
                array[index] = item;
            }
        }

        public static void Clear<T>(this T[] array)
        {
            Array.Clear(array, 0, array.Length);
        }

        // Adds to result the items of list that are not in other.
        public static void Except<T>(this List<T> list, List<T> other, List<T> result)
        {
            // Contains scans other linearly for each item. Duplicates in list are each added, and
            // result is appended to, not cleared first.
            for (int i = 0; i < list.Count; i++)
            {
                if (!other.Contains(list[i]))
                {
                    result.Add(list[i]);
                }
            }
        }

        public static string ToString<T>(this List<T> list, Func<T, string> toString)
        {
            // For example, [1, 2] with x => x.ToString() gives "[1, 2]", and an empty list gives
            // "[]".
            return "[" + string.Join(", ", list.ConvertAll(toString.Invoke)) + "]";
        }

        // Takes the default value explicitly, so it never competes with the framework's GetValueOrDefault(key) for Dictionary.
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetRendererAlpha(this SpriteRenderer renderer, float alpha)
        {
            // The colour has to be read, changed and assigned back, because SetAlpha returns a
            // changed copy.
            renderer.color = renderer.color.SetAlpha(alpha);
        }

        public static void SetRenderersAlpha(this SpriteRenderer[] renderers, float alpha)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].SetRendererAlpha(alpha);
            }
        }

        public static void FadeIn(this SpriteRenderer renderer, float startTime, float duration)
        {
            renderer.SetRendererAlpha(FadeProgress(startTime, duration));
        }

        public static void FadeIn(this SpriteRenderer[] renderers, float startTime, float duration)
        {
            renderers.SetRenderersAlpha(FadeProgress(startTime, duration));
        }

        public static void FadeOut(this SpriteRenderer[] renderers, float startTime, float duration)
        {
            renderers.SetRenderersAlpha(1f - FadeProgress(startTime, duration));
        }

        private static float FadeProgress(float startTime, float duration)
        {
            // With startTime 10 and duration 2, a time of 11 gives 0.5. Times before 10 clamp to 0
            // and times after 12 clamp to 1.
            return Mathf.Clamp01((Time.timeSinceLevelLoad - startTime) / duration);
        }

        public static void IncrementRenderersOrderLayer(this SpriteRenderer[] renderers)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].sortingOrder++;
            }
        }

        public static void DecrementRenderersOrderLayer(this SpriteRenderer[] renderers)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].sortingOrder--;
            }
        }

        public static void SetColor(this ParticleSystem system, Color color)
        {
            // Particle system modules are structs that forward to the system, so setting the field
            // on this local copy changes the system.
            var main = system.main;
            main.startColor = color;
        }

        public static void SetColorOverLifetime(this ParticleSystem system, Gradient gradient)
        {
            var colorOverLifetime = system.colorOverLifetime;
            // Without enabling the module, the gradient would have no effect.
            colorOverLifetime.enabled = true;
            colorOverLifetime.color = gradient;
        }

        public static void AddOnClickListener(this Button button, Action action)
        {
            // The Action is wrapped through its Invoke method so that it fits UnityEvent's
            // UnityAction.
            button.onClick.AddListener(action.Invoke);
        }

        public static void AddOnValueChangedListener(this Toggle toggle, Action<bool> action)
        {
            toggle.onValueChanged.AddListener(action.Invoke);
        }
    }
}
