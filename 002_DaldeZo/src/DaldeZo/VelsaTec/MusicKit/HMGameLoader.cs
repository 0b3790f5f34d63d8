/*
 * Builds a playable game from an activity description and later tears it down. LoadAsync
 * instantiates the game prefab under an inactive root. It disables an audio listener and, in guide
 * mode, button colliders, then finds or adds the gameplay component. Next it loads each score's
 * text and music in list order, counting the notes that need evaluation. After all scores, it
 * preloads the audio and video clips the notes name and hands everything to the gameplay's
 * LoadGame. Assets loaded through LoadAudioAsync, LoadVideoAsync and LoadScoreAsync are recorded
 * in loadedGame.Assets, so Unload can release them along with the prefab, music and root object.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Constant;
using DaldeZo.VelsaTec.Logs;
using DaldeZo.VelsaTec.Model;
using UnityEngine;
using Newtonsoft.Json;
using Object = UnityEngine.Object;
using VEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class HMGameLoader
    {
        /// <summary>
        /// Returns null when activityInfo is null, when the prefab fails to load, or when the
        /// prefab holds neither HMBaseGamePlay nor HMGame.
        /// </summary>
        public static async Task<HMLoadedGameInfo> LoadAsync(ActivityInfo activityInfo)
        {
            if (activityInfo == null)
            {
                return null;
            }

            Asset prefabAsset =
                await Singleton<ResManager>.Instance.LoadPrefabARAsync(activityInfo.prefabPath);
            if (prefabAsset == null)
            {
                return null;
            }

            HMLoadedGameInfo loadedGame = new HMLoadedGameInfo();
            loadedGame.ActivityInfo = activityInfo;
            loadedGame.PrefabAsset = prefabAsset;

            GameObject prefab = loadedGame.PrefabAsset.asset as GameObject;
            // Instantiating under an inactive root keeps the prefab's components from running
            // Awake, OnEnable or Start until the loader has adjusted them.
            loadedGame.GameGo = new GameObject("GameRoot");
            loadedGame.GameGo.SetActive(false);
            Object.Instantiate(prefab, loadedGame.GameGo.transform);
            // Only the first listener found is disabled, leaving the host scene's listener in
            // charge. The root is inactive, so every search below includes inactive objects.
            AudioListener audioListener = loadedGame.GameGo.GetComponentInChildren<AudioListener>(true);
            if (audioListener != null)
            {
                audioListener.enabled = false;
            }
            
            // In guide mode, the Collider2D of every ColiderButton in the game is switched off.
            if (activityInfo.activityMode == (int)ActivityInfo.ActivityModeEnum.Guide)
            {
                var btns = loadedGame.GameGo.GetComponentsInChildren<ColiderButton>(true);
                if (btns != null)
                {
                    foreach (var button in btns)
                    {
                        button.GetComponent<Collider2D>().enabled =false;
                    }
                }
            }

            // A prefab holding only an HMGame is adapted: an HMBaseGamePlay is added beside it and
            // pointed at it. The HMGame is disabled so its own Start does not run and auto-start a
            // round.
            loadedGame.GamePlay = loadedGame.GameGo.GetComponentInChildren<HMBaseGamePlay>(true);
            if (loadedGame.GamePlay == null)
            {
                HMGame compatiable = loadedGame.GameGo.GetComponentInChildren<HMGame>(true);
                if (compatiable == null)
                {
                    return null;
                }

                loadedGame.GamePlay = compatiable.gameObject.AddComponent<HMBaseGamePlay>();
                loadedGame.GamePlay.HMGame = compatiable;
                compatiable.enabled = false;
            }

            List<string> xmlPaths = new List<string>();
            // xmlPaths gets an entry for every score, but bgms only for scores with an audio path,
            // so the two arrays line up by index only when every score has audio.
            List<TeltavikAudioSource> bgmSources = new List<TeltavikAudioSource>();
            loadedGame.LoadedScores = new List<HMLoadedScoreInfo>();
            loadedGame.Assets = new List<Asset>();

            List<ScoreInfo> scoreList = activityInfo.scoreList;
            // totalEvaluation is reset and then summed over every loaded score, adding one per
            // note that has NeedEvaluate and is not a guide. For example, five flagged notes, two
            // of them guides, add three.
            activityInfo.totalEvaluation = 0;
            // Scores load strictly one after another. SeqInGame keeps the scoreList index, so it
            // can skip numbers when a score fails.
            for (int i = 0; i < scoreList.Count; i++)
            {
                // Score file
                xmlPaths.Add(scoreList[i].xmlPath);

                HMScore score = await LoadScoreAsync(scoreList[i].xmlPath, loadedGame);
                // Audio file
                TeltavikAudioSource audioSource = null;
                if (!string.IsNullOrEmpty(scoreList[i].audioPath))
                {
                    Asset audioAsset = await LoadAudioAsync(loadedGame, scoreList[i].audioPath);

                    AudioClip audioClip = null;
                    if (audioAsset != null)
                    {
                        audioClip = audioAsset.asset as AudioClip;
                    }

                    // Music is created and added to bgms even for a score whose text then fails,
                    // so bgms still counts that score.
                    audioSource = Singleton<AudioManager>.Instance.LoadAudio(audioClip, 1f, false, true);
                    bgmSources.Add(audioSource);
                }

                // A score the loader gives as null (no notes, or no text) is left out of the rounds;
                // its path and music stay in the arrays beside the others.
                if (score == null)
                {
                    continue;
                }

                HMLoadedScoreInfo loadedScoreInfo = new HMLoadedScoreInfo();
                loadedScoreInfo.scoreId = scoreList[i].scoreId;
                loadedScoreInfo.Score = score;
                loadedScoreInfo.LoadedGame = loadedGame;
                loadedScoreInfo.ScoreMusic = audioSource;
                loadedScoreInfo.ScorePath = scoreList[i].xmlPath;
                loadedScoreInfo.SeqInGame = i;
                loadedGame.LoadedScores.Add(loadedScoreInfo);

                foreach (HMPart part in score.Parts)
                {
                    foreach (HMNoteInfo noteInfo in part.NoteList)
                    {
                        activityInfo.totalEvaluation += (noteInfo.NeedEvaluate && !noteInfo.isGuide()) ? 1 : 0;
                    }
                }
            }

            loadedGame.GamePlay.musicXmlPaths = xmlPaths.ToArray();
            loadedGame.GamePlay.bgms = bgmSources.ToArray();
            // Resources are gathered from the notes of LoadedScores, so they load only after every
            // score. The gameplay's LoadGame runs last and sees the dictionaries filled.
            await LoadResources(loadedGame);

            await loadedGame.GamePlay.LoadGame(loadedGame);
            return loadedGame;
        }

        /// <summary>
        /// Releases the root object, the prefab, every recorded asset, the score music and the
        /// per-note audio sources, nulling each reference after it is released.
        /// </summary>
        public static void Unload(HMLoadedGameInfo loadedGame)
        {
            if (loadedGame == null)
            {
                return;
            }

            if (loadedGame.GameGo != null)
            {
                // Destroy is deferred to the end of the frame, so the GamePlay component below can
                // still be read.
                Object.Destroy(loadedGame.GameGo);
                loadedGame.GameGo = null;
            }

            if (loadedGame.PrefabAsset != null)
            {
                loadedGame.PrefabAsset.Release();
                loadedGame.PrefabAsset = null;
            }

            if (loadedGame.Assets != null)
            {
                for (int i = 0; i < loadedGame.Assets.Count; i++)
                {
                    loadedGame.Assets[i].Release();
                }

                loadedGame.Assets = null;
            }

            if (loadedGame.GamePlay.bgms != null)
            {
                int len = loadedGame.GamePlay.bgms.Length;
                for (int i = 0; i < len; i++)
                {
                    var item = loadedGame.GamePlay.bgms[i];
                    // A null music entry is logged and skipped, and the remaining entries are
                    // still released.
                    if (item == null)
                    {
                        Log.Error("BGM为Null");
                        continue;
                    }

                    item.Release();
                }
                loadedGame.GamePlay.bgms = null;
            }

            if (loadedGame.AudioResources != null)
            {
                foreach (TeltavikAudioSource audioResource in loadedGame.AudioResources.Values)
                {
                    audioResource.Release();
                }

                loadedGame.AudioResources = null;
            }
        }

        /// <summary>
        /// Loads each audio and video clip named by any note once per name, keyed by the bare name
        /// in AudioResources or VideoResources. ResourceRef counts the note references to each
        /// loaded name. Its keys are prefixed audio_ or video_ so the two kinds never collide. Two
        /// notes naming the same clip load it once and leave its count at 2. A name whose load
        /// fails gets no count, so a later note naming it tries again.
        /// </summary>
        private static async Task LoadResources(HMLoadedGameInfo loadedGame)
        {
            if (loadedGame.LoadedScores != null)
            {
                loadedGame.AudioResources = new Dictionary<string, TeltavikAudioSource>();
                loadedGame.VideoResources = new Dictionary<string, Asset>();
                loadedGame.ResourceRef = new Dictionary<string, int>();

                foreach (HMLoadedScoreInfo loadedScore in loadedGame.LoadedScores)
                {
                    var noteList = loadedScore.Score.NoteList;
                    if (noteList != null)
                    {
                        foreach (HMNoteInfo noteInfo in noteList)
                        {
                            if (noteInfo.AudioResources != null)
                            {
                                foreach (string audioName in noteInfo.AudioResources)
                                {
                                    string refName = "audio_" + audioName;
                                    if (loadedGame.ResourceRef.ContainsKey(refName))
                                    {
                                        loadedGame.ResourceRef[refName]++;
                                        continue;
                                    }

                                    // Audio clips are looked up by name as .ogg files under the
                                    // activity's own audio folder.
                                    string uri = $"Assets/Resource/RuntimeRes/Games/{loadedGame.ActivityInfo.activityName}/Audios/{audioName}.ogg";
                                    Asset asset = await LoadAudioAsync(loadedGame, uri);

                                    if (asset != null)
                                    {
                                        var audioSource = Singleton<AudioManager>.Instance.LoadAudio(asset.asset as AudioClip, 1f, false, true);
                                        Log.Error(audioName);
                                        loadedGame.AudioResources.Add(audioName, audioSource);
                                        loadedGame.ResourceRef.Add(refName, 1);
                                    }
                                }
                            }

                            if (noteInfo.VideoResources != null)
                            {
                                // The full-screen player prefab is loaded once, the first time any
                                // note names a video. It is kept in VideoPlayerAsset rather than
                                // in Assets.
                                if (loadedGame.VideoPlayerAsset == null)
                                {
                                    Asset asset =
                                        await Singleton<ResManager>.Instance.LoadPrefabARAsync(
                                            $"Assets/Resource/RuntimeRes/Common/Prefabs/Game/FullScreenPlayer.prefab");
                                    loadedGame.VideoPlayerAsset = asset;
                                }

                                foreach (string videoName in noteInfo.VideoResources)
                                {
                                    string refName = "video_" + videoName;
                                    if (loadedGame.ResourceRef.ContainsKey(refName))
                                    {
                                        loadedGame.ResourceRef[refName]++;
                                        continue;
                                    }

                                    string uri = "";
                                    // The course matching AppConfig.RhythmTrainerCourseId uses one
                                    // shared video folder; other activities read from a folder
                                    // named after the activity.
                                    if (loadedGame.ActivityInfo.courseId == AppConfig.RhythmTrainerCourseId)
                                    {
                                        uri =
                                            $"Assets/Resource/RuntimeRes/RhythmTrainerVideos/{videoName}.mp4";
                                    }
                                    else
                                    {
                                        uri =
                                            $"Assets/Resource/RuntimeRes/GameVideos/{loadedGame.ActivityInfo.activityName}/{videoName}.mp4";
                                    }


                                    Asset asset = await LoadVideoAsync(loadedGame, uri);
                                    if (asset != null)
                                    {
                                        loadedGame.VideoResources.Add(videoName, asset);
                                        loadedGame.ResourceRef.Add(refName, 1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// loadedGame.Assets must already exist, as LoadAsync creates it before the first load. A
        /// loaded asset is appended so Unload releases it, while a failed load returns null and
        /// records nothing.
        /// </summary>
        public static async Task<Asset> LoadAudioAsync(HMLoadedGameInfo loadedGame, string path)
        {
            Asset audioAsset = await Singleton<ResManager>.Instance.LoadAudioARAsync(path);
            if (audioAsset == null)
            {
                return null;
            }

            loadedGame.Assets.Add(audioAsset);

            return audioAsset;
        }

        private static async Task<Asset> LoadVideoAsync(HMLoadedGameInfo loadedGame, string path)
        {
            Asset videoAsset = await Singleton<ResManager>.Instance.LoadVideoARAsync(path);
            if (videoAsset == null)
            {
                return null;
            }

            loadedGame.Assets.Add(videoAsset);

            return videoAsset;
        }

        /// <summary>
        /// The text asset is recorded in Assets before its content is read. Missing text reaches
        /// LoadScore as null and yields a null score.
        /// </summary>
        public static async Task<HMScore> LoadScoreAsync(string scorePath, HMLoadedGameInfo loadedGameInfo)
        {
            Asset asset = await Singleton<ResManager>.Instance.LoadTextAssetAsync(scorePath);
            loadedGameInfo.Assets.Add(asset);
            TextAsset textAsset = asset.asset as TextAsset;
            Log.Error(scorePath);

            string text = textAsset?.text;
            return await LoadScore(scorePath, text);
        }

        /// <summary>
        /// Load score from file
        /// </summary>
        /// <param name="scorePath"></param>
        /// <returns></returns>
        public static async Task<HMScore> LoadScore(string scorePath)
        {
            // This load is not recorded in any HMLoadedGameInfo; HMGame's path-based StartGame
            // uses this form.
            string text = Singleton<ResManager>.Instance.LoadTextAsset(scorePath)?.text;
            return await LoadScore(scorePath, text);
        }

        /// <summary>
        /// Load score from text
        /// </summary>
        /// <param name="scorePath"></param>
        /// <returns></returns>
        private static async Task<HMScore> LoadScore(string scorePath, string text)
        {
            // A score counts as loaded only if it parses and has at least one note. Either failure
            // logs an error with the path and returns null.
            if (text != null)
            {
                HMScore score = await HMScore.Read(text);
                if (score != null && score.NoteList.Count > 0)
                {
                    return score;
                }
                else
                {
                    Debug.LogError("Score is empty: " + scorePath);
                }
            }
            else
            {
                Debug.LogError("Bad score file: " + scorePath);
            }

            return null;
        }
    }
}
