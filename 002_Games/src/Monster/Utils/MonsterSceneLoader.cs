/*
 * A scene-loading component with two fading overlays, a full-game one and a sub one, both created
 * once from prefabs under this object and then hidden. Scene changes go straight through
 * SceneManager, or in ReplaceScene through an async load whose activation waits behind the main
 * overlay. Showing an overlay snaps it to full opacity and cancels any fade running on it. Hiding
 * starts a 0.4 second iTween fade whose callbacks lower and then deactivate both overlays.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Monster.Utils
{
    public class MonsterSceneLoader : Singleton<MonsterSceneLoader>
    {
        private CanvasGroup loadingGame;
        private CanvasGroup loadingSub;
        private CanvasGroup currentLoading;

        private static DateTime dtNowPause;

        void Awake()
        {
            // A second copy removes only this component, leaving its GameObject, and creates no
            // overlays.
            if (this != Singleton<MonsterSceneLoader>.Instance)
            {
                Destroy(this);
                return;
            }

            loadingGame = Instantiate(Resources.Load<GameObject>("Boss/UIPrefabs/GameLoader"), transform).GetComponentInChildren<CanvasGroup>();
            loadingSub = Instantiate(Resources.Load<GameObject>("Boss/UIPrefabs/SubLoader"), transform).GetComponentInChildren<CanvasGroup>();

            loadingGame.gameObject.SetActive(false);
            loadingSub.gameObject.SetActive(false);
        }

        public void Replace(Scene scene)
        {
            // Passes through the "Null" scene, and after each load it unloads unused assets and
            // collects garbage.
            SceneManager.LoadScene("Null");
            Resources.UnloadUnusedAssets();
            GC.Collect();

            SceneManager.LoadScene(scene.ToString());
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        public void Hover(string sceneName)
        {
            // Loads the scene on top of the current ones only when it is not already loaded;
            // Dispose unloads it only when it is loaded.
            if (!SceneManager.GetSceneByName(sceneName).isLoaded)
            {
                SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
            }
        }

        public void Dispose(string sceneName)
        {
            if (SceneManager.GetSceneByName(sceneName).isLoaded)
            {
                SceneManager.UnloadScene(sceneName);
            }
        }

        public string GetActiveScecneName()
        {
            return SceneManager.GetActiveScene().name;
        }

        private IEnumerator ReplaceScene(string sceneName)
        {
            AsyncOperation async = SceneManager.LoadSceneAsync(sceneName);
            async.allowSceneActivation = false;
            // While activation is held back, Unity reports progress only up to 0.9, so this loop
            // waits until loading has done everything except activation.
            while (async.progress < 0.9f)
            {
                yield return new WaitForEndOfFrame();
            }

            LoadingMain(true);
            yield return new WaitForSeconds(0.3f);

            async.allowSceneActivation = true;

            LoadingMain(false);
        }

        public void LoadingMain(bool active = true)
        {
            currentLoading = loadingGame;
            ShowLoading(active);
        }

        public void LoadingSub(bool active)
        {
            currentLoading = loadingSub;
            ShowLoading(active);
        }

        private void ShowLoading(bool active)
        {
            if (active)
            {
                if (currentLoading.gameObject.activeSelf)
                {
                    return;
                }

                currentLoading.gameObject.SetActive(true);

                // A fade left over from an earlier hide would keep lowering alpha, so its iTween
                // component is removed before alpha is set to 1.
                if (currentLoading.GetComponent<iTween>() != null)
                {
                    Destroy(currentLoading.GetComponent<iTween>());
                }

                currentLoading.gameObject.SetActive(active);
                currentLoading.alpha = 1;
            }
            else
            {
                // The tween sits on the overlay object but calls the two named methods on this
                // object. When both overlays are active, both fade.
                iTween.ValueTo(currentLoading.gameObject, iTween.Hash(
                    "from", 1,
                    "to", 0,
                    "time", 0.4f,
                    "onupdate", "OnUpdateLoadingMain",
                    "oncomplete", "OnCompleteLoadingMain",
                    "onupdatetarget", this.gameObject,
                    "oncompletetarget", this.gameObject));
            }
        }

        private void OnUpdateLoadingMain(float value)
        {
            if (loadingGame.gameObject.activeSelf)
            {
                loadingGame.alpha = value;
            }

            if (loadingSub.gameObject.activeSelf)
            {
                loadingSub.alpha = value;
            }
        }

        private void OnCompleteLoadingMain()
        {
            if (loadingGame.gameObject.activeSelf)
            {
                loadingGame.alpha = 0;
            }

            if (loadingSub.gameObject.activeSelf)
            {
                loadingSub.alpha = 0;
            }
            loadingGame.gameObject.SetActive(false);
            loadingSub.gameObject.SetActive(false);
        }
    }
}
