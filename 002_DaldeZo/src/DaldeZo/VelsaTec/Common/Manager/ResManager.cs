/*
 * Acts as the game's resource loader on top of VEngine's Asset API, with typed loads for text,
 * prefabs, sprites, audio, Spine graphics and video. Most kinds come as a direct call that unwraps
 * the loaded object, an "AR" call that returns the Asset handle itself, and an async call that
 * polls the handle until it reports done. Audio can also be fetched outside the asset system as
 * Ogg Vorbis through UnityWebRequest, from a local file or a URL. The single instance comes from
 * Singleton<ResManager>.Instance, whose construction runs Init.
 */
using DG.Tweening;
using System;
using System.Threading.Tasks;

using UnityEngine;
using VEngine;

using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Spine.Unity;
using UnityEngine.Networking;
using UnityEngine.Video;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Logs;
namespace DaldeZo.VelsaTec.Common.Manager
{
    public class ResManager : Singleton<ResManager>, IRes
    {
        /// <summary>
        /// Left empty; the Singleton base constructor calls it once, when Instance first creates
        /// the manager.
        /// </summary>
        public override void Init()
        {
        }

        #region AR

        private Asset LoadAsset<T>(string path)
        {
            return Asset.Load(path, typeof(T));
        }
        private void LoadAssetAsync<T>(string path, Action<Asset> loadAct)
        {
            Asset.LoadAsync(path, typeof(T), loadAct);
        }

        /// <summary>
        /// Starts the load with no callback, then awaits Awaiters.Until, which re-checks isDone. A
        /// null handle makes the condition true at once, so the task completes with null instead of
        /// waiting forever.
        /// </summary>
        private async Task<Asset> LoadAssetAsyncTask<T>(string path) where T : Object
        {
            Asset loadAsset = Asset.LoadAsync(path, typeof(T), null);
            await Awaiters.Until(() => loadAsset?.isDone ?? true);
            return loadAsset;
        }
        #endregion
        /// <summary>
        /// Blocking load that casts the loaded object to T. The cast throws InvalidCastException
        /// when the object stored at path is not a T.
        /// </summary>
        public T LoadRes<T>(string path) where T : Object
        {
            return (T)Asset.Load(path, typeof(T)).asset;
        }
        public GameObject LoadPrefab(int Id)
        {
            return null;
        }
        public Sprite LoadSprite(int Id)
        {
            return null;
        }
        public AudioClip LoadAudio(int Id)
        {
            return null;
        }

        public TextAsset LoadTextAsset(string path)
        {
            return LoadRes<TextAsset>(path);
        }
        public Asset LoadTextAssetAR(string path)
        {
            return LoadAsset<TextAsset>(path);
        }

        public async Task<Asset> LoadTextAssetAsync(string path)
        {
            return await LoadAssetAsyncTask<TextAsset>(path);
        }

        public GameObject LoadPrefab(string path)
        {
            return LoadRes<GameObject>(path);
        }
        public Asset LoadPrefabAR(string path)
        {
            return LoadAsset<GameObject>(path);
        }
        public async Task<Asset> LoadPrefabARAsync(string path)
        {
            return await LoadAssetAsyncTask<GameObject>(path);
        }

        public Sprite LoadSprite(string path)
        {
            return LoadRes<Sprite>(path);
        }

        public Asset LoadSpriteAR(string path)
        {
            return Asset.Load(path, typeof(Sprite));
        }
        public async Task<Asset> LoadSpriteARAsync(string path)
        {
            return await LoadAssetAsyncTask<Sprite>(path);
        }

        public Asset LoadAudioAR(string path)
        {
            return LoadAsset<AudioClip>(path);
        }

        public AudioClip LoadAudio(string path)
        {
            return LoadRes<AudioClip>(path);
        }
        public async Task<Asset> LoadAudioARAsync(string path)
        {
            return await LoadAssetAsyncTask<AudioClip>(path);
        }

        public SkeletonGraphic LoadSpine(string path)
        {
            return LoadRes<SkeletonGraphic>(path);
        }

        public SkeletonGraphic LoadSpine(int Id)
        {
            return null;
        }

        /// <summary>
        /// The numeric id is used as the asset path itself, so id 12 loads the prefab at path "12".
        /// </summary>
        public GameObject LoadTimeline(int Id)
        {
            return LoadRes<GameObject>(Id.ToString());
        }


        public TextAsset LoadMusicXml(string path)
        {
            return LoadRes<TextAsset>(path);
        }

        public Asset LoadMusicXmlAR(string path)
        {
            return LoadAsset<TextAsset>(path);
        }

        public Asset LoadVideoAR(string path)
        {
            return LoadAsset<VideoClip>(path);
        }
        public async Task<Asset> LoadVideoARAsync(string path)
        {
            return await LoadAssetAsyncTask<VideoClip>(path);
        }

        public async Task<AudioClip> LoadAudioRecord(string filePath)
        {
            var uri = "file://" + filePath;
            using (UnityWebRequest uwr = UnityWebRequestMultimedia.GetAudioClip(uri, AudioType.OGGVORBIS))
            {
                await uwr.SendWebRequest();
                // On a network error the message is logged and null is returned. Otherwise the
                // clip is taken from the handler before the using block disposes the request.
                if (uwr.isNetworkError)
                {
                    Debug.Log(uwr.error);
                    return null;
                }
                else
                {
                    return DownloadHandlerAudioClip.GetContent(uwr);
                }
            }
        }
        public async Task<AudioClip> LoadWebAudio(string url, bool needTeltavikHeader, bool isNeedStream = true)
        {
            using (UnityWebRequest uwr = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.OGGVORBIS))
            {
                // With streaming on, the clip handler is set to stream and to keep the data
                // uncompressed. Both flags are set before the request is sent.
                if (isNeedStream)
                {
                    ((DownloadHandlerAudioClip)uwr.downloadHandler).compressed = false;
                    ((DownloadHandlerAudioClip)uwr.downloadHandler).streamAudio = true;
                }

                // The referer header is added only when needTeltavikHeader is true.
                if (needTeltavikHeader)
                {
                    uwr.SetRequestHeader("referer", "referer.musicapp.example");
                }
                await uwr.SendWebRequest();
                // An error is logged, and control falls out of the using block to the final return
                // null, so callers must handle a null clip.
                if (uwr.isNetworkError)
                {
                    Log.Error(uwr.error);
                }
                else
                {
                    return DownloadHandlerAudioClip.GetContent(uwr);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false for null, empty or whitespace paths without querying Versions.
        /// </summary>
        public bool IsAssetExist(string path)
        {
            if ((path == null) || (string.IsNullOrWhiteSpace(path)))
            {
                return false;
            }

            // path is this method's own copy of the argument, so if GetAsset rewrites it through
            // ref, the caller's string stays unchanged.
            var asset = Versions.GetAsset(ref path);

            return asset != null;
        }
    }
}
