/*
 * Preloads bike model prefabs so later use is faster, then discards the instances. FillCache
 * stacks the codes, and it must run before caching starts because CacheList is created there.
 * Setting CacheActive, or calling SetCacheActive(true), starts the DoCache coroutine. Each run
 * loads and instantiates up to two prefabs from the stack, keeps only the newest instance, and
 * destroys it at the end.
 */
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.utilities.memory;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace alsanex.ralleria.view.components {
    public class CacheBehavior : MonoBehaviour {

        public static CacheBehavior Instance = null;
        public bool CacheActive;
        private bool _CacheActive;
        private Stack CacheList;
        private bool first = true;
        void Awake() {
            Shader.WarmupAllShaders();
            Instance = this;
        }
       
        public void FillCache(List<string> bikeCodes) {
            CacheList = new Stack();
            // On low-memory devices the stack stays empty, so DoCache loads nothing.
            if (!Memory.LowMemoryDevice) {
                foreach (string str in bikeCodes) {
                    Logger.Log("Pushing models to cache list: {0}", str);
                    CacheList.Push(str);
                }
            }
        }

        public void ReceivedMemoryWarning(string message) {
            Debug.Log("Memory Manager RECEIVED LOW MEMORY WARNING!");
            Resources.UnloadUnusedAssets();
            System.GC.Collect();

            if (Memory.LowMemoryDevice) {
            }
        }

        void Update() {
            if (!Memory.LowMemoryDevice) {
                // Comparing the public flag with its private mirror lets other code start caching
                // just by setting CacheActive.
                if (CacheActive != _CacheActive) {
                    SetCacheActive(CacheActive);
                }
            }
        }

        public void SetCacheActive(bool active) {
            if (_CacheActive != active) {
                _CacheActive = active;
                CacheActive = active;
                if (active) {
                    StartCoroutine(DoCache());
                }
            }
        }
        IEnumerator DoCache() {
            int itemCount = 0;

            // The extra delay runs only on the first activation.
            if (first) {
                //wait at least 2 frames to be sure things are posted to GPU after initial load...
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForSeconds(0.35f);
                first = false;
            }

            yield return new WaitForSeconds(0.25f);
            yield return new WaitForEndOfFrame();
            
            GameObject go = null;
            // Each run pops at most two codes, so five codes need three activations (2, 2, 1).
            // Clearing _CacheActive stops the loop early.
            while (_CacheActive && (CacheList.Count > 0 && itemCount < 2)) {
                string cacheItem = (string)CacheList.Pop();
                ResourceRequest resource = Resources.LoadAsync("Prefabs/Models/" + cacheItem);
                yield return resource;

                if (_CacheActive) {
                    // Only one instance stays alive, because the previous one is destroyed before
                    // the next is made.
                    if (go != null) {
                        Destroy(go);
                    }
                    go = (GameObject)Instantiate(resource.asset);
                    yield return new WaitForEndOfFrame();
                }
                itemCount++;
            }

            // Both flags are reset, so a later activation resumes with the codes still left on the
            // stack.
            _CacheActive = CacheActive = false;
            Destroy(go);
        }
    }
}
