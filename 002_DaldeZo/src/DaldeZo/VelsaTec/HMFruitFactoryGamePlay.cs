/*
 * Runs one round of the fruit-factory rhythm game and its closing juice scene. While the component
 * is enabled, the score event sets how much juice each juice measure adds and evaluations are
 * tallied. Each reached note drives a per-measure state machine that plays the demo, the pipeline
 * or the finger guide. When the base class ends the round, StartDrinkingJuice pours and drinks the
 * juice, shows a heart chosen from the tallies, resets the scene with InitScene and starts the
 * next round. Audio sources are loaded in Start and released in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.MusicKit;
using DaldeZo.VelsaTec.Logs;
using static MusicXml.Domain.Note;
using Spine.Unity;
using UnityEngine;

namespace DaldeZo.VelsaTec{
    public class HMFruitFactoryGamePlay : HMBaseGamePlay, HMEventListener<HMNoteReachEvent>, HMEventListener<HMOnEvaluationEvent>, HMEventListener<HMScoreReadyEvent>{   
        [System.Serializable]
        public class HMNoteEnumAudioClipDictionary  : SerializableDictionary<NoteType, AudioClip> {}
        /// <summary>
        /// Kind of measure now playing: set by an action on one of the measure's notes, held for
        /// the notes after it, and reset to None on the measure's last note.
        /// </summary>
        public enum PlayState{
            None,
            Example,
            PipelineAnim,
            ShowFinger,
        }

        public SkeletonAnimation FingerSppineAnim;
        public ColiderButton ColiderButton;

        public GameObject ChatHeart;

        /// <summary>
        /// Children of ChatHeart, collected in Start; the end-of-round check uses indexes 0 and 1,
        /// so ChatHeart needs at least two children.
        /// </summary>
        GameObject[] hearts;

        public GameObject ChatGlass;
        public HMFruitJuice HMFruitJuice;
        public Transform HandWithGlass;
        public Transform InHandGlass;

        public Transform MachineGlass;
        public HMFruitJuice MachineGlassFruitJuice;
        public HMFruitJuice InMachineFruitJuice;
        public HMFruitJuice JuiceFlow;

        public SkeletonAnimation FruitMachinePipeline;

        public AudioClip FruitMachineAudioClip;
        public TeltavikAudioSource fruitMachineAudioSource;

        public AudioClip PouringAudioClip;
        public TeltavikAudioSource pouringAudioSource;

        public AudioClip DrinkingAudioClip;
        public TeltavikAudioSource drinkingAudioSource; 

        public AudioClip[] JuiceEvaluateAudioClips;
        public TeltavikAudioSource[] juiceEvaluateAudioSources;

        public HMNoteEnumAudioClipDictionary NoteReachAudioClip;
        Dictionary<NoteType, TeltavikAudioSource> noteReachAudioSource;

        public AudioClip GetSound;
        public TeltavikAudioSource getSoundAudioSource;

        /// <summary>
        /// Local X positions: handInitPosx is where the hand, chat glass and heart wait, and the
        /// targets are where they slide in to.
        /// </summary>
        const float handInitPosx = -16;
        const float handTargetPosx = -5.8f;
        const float chatTargetPosx = -5.6f;

        /// <summary>
        /// Action names matched against note actions in the score; the spawner checks Example too,
        /// so both classes track demo measures the same way.
        /// </summary>
        public const string Example = "视频播放";
        public const string Juice = "榨汁4拍";
        public const string ShowFinger = "引导点击";
        public const string DrinkingJuice = "喝掉果汁反馈表情";
        public const string ReadAloud = "朗读";
        public const string Bucket = "水桶";

        PlayState playState = PlayState.None;
        bool IsReadAloud;
        float oneTimeAddJuiceProgress;

        /// <summary>
        /// guideCount counts demo notes that were scored as hits automatically, so they can be
        /// taken out of the hit tallies later.
        /// </summary>
        int guideCount;
        int excellentCount;
        int goodCount;
        int missCount;

        /// <summary>
        /// Loads one audio source per clip through AudioManager; the note-type clips are keyed by
        /// NoteType so a reached note can find its clip by type.
        /// </summary>
        private void GetAudioSource(){
            fruitMachineAudioSource = AudioManager.Instance.LoadAudio(FruitMachineAudioClip);
            pouringAudioSource = AudioManager.Instance.LoadAudio(PouringAudioClip);
            drinkingAudioSource = AudioManager.Instance.LoadAudio(DrinkingAudioClip);
            getSoundAudioSource = AudioManager.Instance.LoadAudio(GetSound);

            var len = JuiceEvaluateAudioClips.Length;
            juiceEvaluateAudioSources = new TeltavikAudioSource[len];
            
            for(var i = 0;i < len; i++){
                juiceEvaluateAudioSources[i] = AudioManager.Instance.LoadAudio(JuiceEvaluateAudioClips[i]);
            }
            noteReachAudioSource = new();
            foreach(var pair in NoteReachAudioClip){
                noteReachAudioSource.Add(pair.Key, AudioManager.Instance.LoadAudio(pair.Value));
            }
        }

        /// <summary>
        /// Releases each source that GetAudioSource loaded, with no null checks, so GetAudioSource
        /// must have run first.
        /// </summary>
        private void ReleaseAudioSource(){
            fruitMachineAudioSource.Release();
            pouringAudioSource.Release();
            drinkingAudioSource.Release();
            getSoundAudioSource.Release();
            foreach(var audioSource in juiceEvaluateAudioSources){
                audioSource.Release();
            }
            juiceEvaluateAudioSources = null;
            foreach(var audioSource in noteReachAudioSource.Values){
                audioSource.Release();
            }
            noteReachAudioSource = null;
        }

        private void OnDestroy()
        {
            ReleaseAudioSource();
        }

        private void OnEnable(){
            EventRegister.HMEventStartListening<HMNoteReachEvent>(this);
            EventRegister.HMEventStartListening<HMOnEvaluationEvent>(this);
            EventRegister.HMEventStartListening<HMScoreReadyEvent>(this);
        }

        private void OnDisable(){
            EventRegister.HMEventStopListening<HMNoteReachEvent>(this);
            EventRegister.HMEventStopListening<HMOnEvaluationEvent>(this);
            EventRegister.HMEventStopListening<HMScoreReadyEvent>(this);
        }


        private void Start(){
            GetAudioSource();
            hearts = new GameObject[ChatHeart.transform.childCount];
            for(var i = 0;i < hearts.Length; i++){
                hearts[i] = ChatHeart.transform.GetChild(i).gameObject;
                hearts[i].SetActive(false);
            }
            InitScene();
            StartGame();
        }

        /// <summary>
        /// Puts the scene back to its round-start state and clears the tallies. HMFruitJuice
        /// changes are relative and clamped, so SetProgress(1) always leaves the chat glass full
        /// and SetProgress(-1) leaves the tank and machine glass empty; a call made while that
        /// juice is still tweening is dropped.
        /// </summary>
        public void InitScene(){
            guideCount = 0;
            excellentCount = 0;
            goodCount = 0;
            missCount = 0;
            HandWithGlass.localPosition = new Vector3(handInitPosx, HandWithGlass.localPosition.y, HandWithGlass.localPosition.z);
            ChatHeart.transform.localPosition = new Vector3(handInitPosx, ChatHeart.transform.localPosition.y, ChatHeart.transform.localPosition.z);
            ChatGlass.transform.localPosition = ChatHeart.transform.localPosition;

            InHandGlass.gameObject.SetActive(false);
            MachineGlass.gameObject.SetActive(true);

            HMFruitJuice.SetProgress(1);
            foreach(var heart in hearts){
                heart.SetActive(false);
            }

            MachineGlassFruitJuice.SetProgress(-1);
            InMachineFruitJuice.SetProgress(-1);
            // The stream is kept full but hidden; PourJuice shows it and then drains it.
            JuiceFlow.SetProgress(1);
            JuiceFlow.gameObject.SetActive(false);
            
            IsReadAloud = false;
            oneTimeAddJuiceProgress = 0;
        }
        
        /// <summary>
        /// Scans the score once. Any ReadAloud action turns on per-note voice playback, the Bucket
        /// value gives the total juice, and each Juice note counts one juice measure. Example:
        /// Bucket 1 with four Juice notes gives 0.25 per measure. If several notes carry Bucket,
        /// the last one parsed decides the total.
        /// </summary>
        public void OnHMEvent(HMScoreReadyEvent eventType){
            List<HMNoteInfo> noteList = eventType.NoteList;
            float totalProgress = 0;
            int juiceCount = 0;
            for(var i = 0;i < noteList.Count; i++){
                if(noteList[i].HasAction(ReadAloud)){
                    IsReadAloud = true;
                }
                if(noteList[i].HasAction(Bucket) && !float.TryParse(noteList[i].GetActionValue(Bucket), out totalProgress)){
                    Log.Warning("水桶解析出错！请检查xml");
                }
                if(noteList[i].HasAction(Juice)){
                    juiceCount++;
                }
            }
            oneTimeAddJuiceProgress = totalProgress / juiceCount;
        }

        /// <summary>
        /// Excellent and good both play the get sound; miss is only counted.
        /// </summary>
        public void OnHMEvent(HMOnEvaluationEvent eventType){
            switch(eventType.Result){
                case HMEvaluationResult.EXCELLENT:
                    excellentCount++;
                    getSoundAudioSource.Play();
                    break;
                case HMEvaluationResult.GOOD:
                    getSoundAudioSource.Play();
                    goodCount++;
                    break;
                case HMEvaluationResult.MISS:
                    missCount++;
                    break;
            }
        }
        /// <summary>
        /// Runs once per reached note. An action picks the measure's state, the state's per-note
        /// work runs, and on the measure's last note the state's closing work runs. Voice playback
        /// is checked for every note, whatever the state.
        /// </summary>
        public void OnHMEvent(HMNoteReachEvent eventType){
            
            if(eventType.NoteInfo.HasAction(Example)){
                playState = PlayState.Example;
                ColiderButton.IsEnable = false;
            }else if(eventType.NoteInfo.HasAction(Juice)){
                fruitMachineAudioSource.Play();
                playState = PlayState.PipelineAnim;
                FruitMachinePipeline.AnimationState.SetAnimation(0, "PipelineSucking", false);
                // The pipeline animation is stretched to span the measure up to its last note. The
                // loop adds the durations of this note and of each following note, and it stops
                // before the measure's last note. Example: a 2 s animation and four 0.5 s notes,
                // with juice on the first note, give 1.5 s and a time scale of about 1.33.
                var spineAniamtionDurationTime = FruitMachinePipeline.AnimationState.Data.SkeletonData.FindAnimation("PipelineSucking").Duration;
                var noteInfoDuration = eventType.NoteInfo.NoteDurationTime;
                for(var next = eventType.NoteInfo.Next;next is not null && !next.GetIsMeasureLastNote; next = next.Next){
                    noteInfoDuration += next.NoteDurationTime;
                }
                var scale = spineAniamtionDurationTime / noteInfoDuration;
                FruitMachinePipeline.timeScale = scale;
            }else if(eventType.NoteInfo.HasAction(ShowFinger)){
                playState = PlayState.ShowFinger;
                FingerSppineAnim.gameObject.SetActive(true);
                FingerSppineAnim.AnimationState.SetEmptyAnimation(0,0);
                FingerSppineAnim.AnimationState.SetAnimation(0,"clickTutorial", true);
            }
            switch(playState){
                // Each note in a demo measure is scored as a hit automatically.
                case PlayState.Example:
                    guideCount++;
                    HMEvaluator.Instance.Evaluate(true);
                    break;
            }
            // On the measure's last note, a demo measure gives input back, a juice measure fills
            // the tank by one share over this note's duration, and the finger guide is hidden.
            if(eventType.NoteInfo.GetIsMeasureLastNote){
                switch(playState){
                    case PlayState.Example:
                        ColiderButton.IsEnable = true;
                        break;
                    case PlayState.PipelineAnim:
                        InMachineFruitJuice.Duration = eventType.NoteInfo.NoteDurationTime;
                        InMachineFruitJuice.ChangeProgress(oneTimeAddJuiceProgress);
                        break;
                    case PlayState.ShowFinger:
                        FingerSppineAnim.gameObject.SetActive(false);
                        break;
                }
                playState = PlayState.None;
            }
            // A voice clip plays only if the score asked for read-aloud, the note's type has a
            // clip, the note is not a rest, and its BeamIndex is not 2.
            if(IsReadAloud && NoteReachAudioClip is not null 
            && NoteReachAudioClip.ContainsKey(eventType.NoteInfo.Note.Type) 
            && !eventType.NoteInfo.Note.IsRest 
            && eventType.NoteInfo.BeamIndex != 2
            ){
                Log.Error($"Play {eventType.NoteInfo.Note.Type}");
                Log.Error($"Play {noteReachAudioSource[eventType.NoteInfo.Note.Type].teltavikAudioData.audioId}");
                noteReachAudioSource[eventType.NoteInfo.Note.Type].Play();
            }
        }

        protected override void OnRoundEnd(){
            StartCoroutine(StartDrinkingJuice());
        }

        /// <summary>
        /// Drains the machine tank by the given amount while it fills the machine glass, both over
        /// 1.5 s. It then shows the stream, waits, and drains the stream; each wait uses
        /// JuiceFlow.Duration.
        /// </summary>
        IEnumerator PourJuice(float juice){
            JuiceFlow.gameObject.SetActive(true);
            InMachineFruitJuice.Duration = 1.5f;
            InMachineFruitJuice.ChangeProgress(juice);
            MachineGlassFruitJuice.Duration = 1.5f;
            MachineGlassFruitJuice.ChangeProgress(1);
            pouringAudioSource.Play();
            yield return new WaitForSeconds(JuiceFlow.Duration);
            JuiceFlow.ChangeProgress(-1);
            yield return new WaitForSeconds(JuiceFlow.Duration);
        }
        /// <summary>
        /// Each wait matches the tweens just started, so the steps run in turn. The hand fetches
        /// the glass, the chat glass drinks, a heart shows the score, the hand takes an empty glass
        /// back, and then the scene resets.
        /// </summary>
        IEnumerator StartDrinkingJuice(){
            yield return StartCoroutine(PourJuice(-1));
            HandWithGlass.DOLocalMoveX(handTargetPosx,1).OnComplete(()=>{
                MachineGlass.gameObject.SetActive(false);
                InHandGlass.gameObject.SetActive(true);
                HandWithGlass.DOLocalMoveX(handInitPosx,1);
            });
            // Waits only for the hand's inbound move; its return runs while the chat glass slides
            // in.
            yield return new WaitForSeconds(1);
            var chatGlassMoveTime = 0.7f;
            ChatGlass.transform.DOLocalMoveX(chatTargetPosx,chatGlassMoveTime).OnComplete(()=>{
                HMFruitJuice.ChangeProgress(-1);
                drinkingAudioSource.Play();
            });
            // Covers the slide-in plus the drinking tween that starts when the slide-in completes.
            var targetTime = chatGlassMoveTime + HMFruitJuice.Duration;
            yield return new WaitForSeconds(targetTime);

            ChatGlass.transform.DOLocalMoveX(handInitPosx,chatGlassMoveTime);
            yield return new WaitForSeconds(chatGlassMoveTime);

            // Demo hits are counted as excellent, so they are taken out of the hits. Example: 6
            // good, 2 miss gives (6-2)/8 = 0.5, the happy heart. Each miss counts against the
            // score twice, in the numerator and the total.
            var totalGoodCount = goodCount + excellentCount - guideCount;
            var totalCount = totalGoodCount + missCount;
            
            // The better result uses heart 1 and evaluation clip 1, and the worse result uses
            // heart 0 and clip 0.
            if((totalGoodCount - missCount) * 1f / totalCount >= 0.5f){
                juiceEvaluateAudioSources[1].Play();
                hearts[0].SetActive(false);
                hearts[1].SetActive(true);
                ChatHeart.transform.DOLocalMoveX(chatTargetPosx,chatGlassMoveTime);
            }else{
                juiceEvaluateAudioSources[0].Play();
                hearts[0].SetActive(true);
                hearts[1].SetActive(false);
                ChatHeart.transform.DOLocalMoveX(chatTargetPosx,chatGlassMoveTime);
            }

            yield return new WaitForSeconds(1);

            ChatHeart.transform.DOLocalMoveX(handInitPosx,chatGlassMoveTime);
            yield return new WaitForSeconds(chatGlassMoveTime);

            // The machine glass is emptied while it is hidden and reappears when the hand reaches
            // the machine.
            InHandGlass.gameObject.SetActive(true);
            MachineGlassFruitJuice.SetProgress(-1);
            HandWithGlass.DOLocalMoveX(handTargetPosx,1).OnComplete(()=>{
                MachineGlass.gameObject.SetActive(true);
                InHandGlass.gameObject.SetActive(false);
                HandWithGlass.DOLocalMoveX(handInitPosx,1);
            });

            // Two seconds cover both one-second hand moves.
            yield return new WaitForSeconds(2);
            
            InitScene();

            yield return new WaitForSeconds(0.7f);

            StartNextRound();
        }
    }
}
