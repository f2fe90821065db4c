/*
 * Static helpers that load and unload the additive Menu and Client scenes, using MEC coroutines to
 * wait for the async operations. LoadMenu reports whether it started a load, LoadClient runs its
 * callback once the Client scene is present, and UnloadMenu removes the Menu scene a few frames
 * later.
 */
using System;
using System.Collections.Generic;
using MEC;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Client.Menu
{
    public static class MenuHelper
    {
        /// <summary>
        /// Instantiate menu scene.
        /// </summary>
        /// <returns>True if menu scene wasn't loaded.</returns>
        public static bool LoadMenu()
        {
            Scene scene = SceneManager.GetSceneByName("Menu");

            // Returning false when Menu is already loaded tells MobileLifeCycle to reconnect
            // instead.
            if (scene.IsValid() && scene.isLoaded) return false;

            SceneManager.LoadSceneAsync("Menu", LoadSceneMode.Additive);

            return true;
        }

        public static void LoadClient(Action callback)
        {
            Scene scene = SceneManager.GetSceneByName("Client");

            // The callback runs synchronously when the scene already exists.
            if (scene.IsValid() && scene.isLoaded) callback();

            else Timing.RunCoroutine(AsyncClientSceneLoad(callback));
        }

        private static IEnumerator<float> AsyncClientSceneLoad(Action callback)
        {
            AsyncOperation load = SceneManager.LoadSceneAsync("Client", LoadSceneMode.Additive);

            while (!load.isDone) yield return 0f;

            callback();
        }

        public static void UnloadMenu() { Timing.RunCoroutine(AsyncMenuSceneUnload()); }

        private static IEnumerator<float> AsyncMenuSceneUnload()
        {
            // Waits a frame before checking and another before unloading; nothing happens if Menu
            // is not loaded.
            yield return 0f;

            Scene scene = SceneManager.GetSceneByName("Menu");

            if (scene.IsValid() && scene.isLoaded)
            {
                yield return 0f;

                AsyncOperation op = SceneManager.UnloadSceneAsync(scene);

                while (!op.isDone) yield return 0f;
            }
        }
    }
}
