/*
 * Drives one fruit note. It counts down to its reach time, and once a moving note passes its
 * recycle position it follows a curved path through FruitRecyclePosPaths at the mover's speed and
 * then hides. On a hit it plays the pipeline's suck animation sized to the hit and can swap the
 * matching fruit for a fruit effect; on a miss it only hides. SetNoteInfo resets the fruit and the
 * plate colour each time the note is given new info.
 */
using DG.Tweening;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.MusicKit;
using Spine.Unity;
using UnityEngine;

namespace DaldeZo.VelsaTec{
public class HMFruitNote : HMNote
{
    public Transform[] FruitRecyclePosPaths;

    public HMNoteEnumDictionary HitHideFruit;

    public SkeletonAnimation FruitMachinePipeline;
    
    HMFruitChangePlateColor hMFruitChangePlateColor;
    /// <summary>
    /// Path points in world space are read once in Awake; distance is the summed length of the
    /// straight segments between them.
    /// </summary>
    Vector3[] vector3s;
    HMMoving hMMoving;
    float distance;
    bool isTweening;
    protected override void Awake()
    {
        base.Awake();
        hMMoving = GetComponent<HMMoving>();
        hMFruitChangePlateColor = GetComponent<HMFruitChangePlateColor>();
        vector3s = new Vector3[FruitRecyclePosPaths.Length];
        for(int i = 0;i<FruitRecyclePosPaths.Length;i++){
            vector3s[i] = FruitRecyclePosPaths[i].position;
            if(i > 0){
                distance += Vector3.Distance(vector3s[i], vector3s[i-1]);
            }
        }
    }

    /// <summary>
    /// Turns every fruit back on and the plate white, so a reused note does not keep the previous
    /// note's look.
    /// </summary>
    public override void SetNoteInfo(HMNoteInfo newNoteInfo, Vector3 direction, Vector3 recyclePos, HMNote beam1Note = null) {
        base.SetNoteInfo(newNoteInfo, direction, recyclePos, beam1Note);
        
        foreach(var pair in HitHideFruit)
        {
            pair.Value.gameObject.SetActive(true);
        }
        hMFruitChangePlateColor.ChangeColor(Color.white);
    }


    protected override void Update()
    {
        if(noteInfo == null){
            return;
        }
        // Until the note is evaluated, the countdown is written into its note info; after that,
        // only the local copy keeps counting.
        if(noteInfo.Result == HMEvaluationResult.NONE){
            noteInfo.ReachTime -= HMTimer.Instance.DeltaTime(this);
            remainReachTime = noteInfo.ReachTime;
        }else{
            remainReachTime -= HMTimer.Instance.DeltaTime(this);
        }

        if(isMoving){
            // The recycle position counts as passed on any axis the note moves along. isTweening
            // stops the path from restarting every frame.
            if(((direction.x < 0 && transform.position.x <= recyclePos.x) 
            || (direction.x > 0 && transform.position.x >= recyclePos.x) 
            || (direction.y < 0 && transform.position.y <= recyclePos.y) 
            || (direction.y > 0 && transform.position.y >= recyclePos.y) 
            || (direction.z < 0 && transform.position.z <= recyclePos.z) 
            || (direction.z > 0 && transform.position.z >= recyclePos.z))
            && !isTweening){
                isTweening = true;
                hMMoving.enabled = false;
                // Time is set from the straight-segment length and the mover's speed. Example:
                // segments of 3 and 4 at speed 7 take 1 s; the mover stays off until the path
                // ends.
                var time = distance / hMMoving.Speed;
                transform.DOPath(vector3s, time, PathType.CatmullRom,PathMode.Full3D,10,Color.blue).OnComplete(() =>{
                    isTweening = false;
                    hMMoving.enabled = true;
                    gameObject.SetActive(false);
                });
            }
        }else if(remainReachTime <= 0){
            // A note that is not moving hides once its remaining reach time runs out.
            gameObject.SetActive(false);
        }
    }

    public override void OnBeamHit(HMEvaluationResult beamResult)
    {
        var result = noteInfo.Result;
        if (result == HMEvaluationResult.EXCELLENT || result == HMEvaluationResult.GOOD)
        {
            SetNoteActive(curHitNotes, false);
            if (Hit1Hit2 != null)
            {
                Hit1Hit2.SetActive(true);
            }
            else{
                // SpawnEffect turns the note back on, so the note ends up active and showing the
                // effect.
                gameObject.SetActive(false);
                var duration = HitEffectTime == HitEffectTimeType.ReachTime ? totalReachTime : noteInfo.NoteDurationTime;
                SpawnEffect(duration);
            }
        }
        else if (result == HMEvaluationResult.MISS)
        {
            SetNoteActive(MissNotes, false);
            if (Miss1Hit2 != null)
            {
                Miss1Hit2.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }

    protected override void PlayHitEffect()
    {
        if (HitEffect == null)
        {
            return;
        }
        var hitDuration = HitEffectTime == HitEffectTimeType.ReachTime ? totalReachTime : noteInfo.NoteDurationTime;
        // The timeScale is shared by every track of this skeleton, so this rate also applies to
        // track 0. Example: a 1 s animation and a 0.5 s hit give timeScale 2.
        FruitMachinePipeline.AnimationState.SetAnimation(1, "BigMouthSuck", false);
        var spineAniamtionDurationTime = FruitMachinePipeline.AnimationState.Data.SkeletonData.FindAnimation("BigMouthSuck").Duration;
        var scale = spineAniamtionDurationTime / hitDuration;
        FruitMachinePipeline.timeScale = scale;
        // Eighth notes get the animation here but no fruit effect.
        if(noteEnum == HMNoteType.Eighth || noteEnum == HMNoteType.EighthBeam){
            return;
        }
        SpawnEffect(hitDuration);
    }

    /// <summary>
    /// Reactivates the note. For a note type with a hide-fruit entry, it shows the fruit's parent,
    /// hides the fruit, creates HitEffect at the fruit's position, and then passes the type and
    /// duration to the effect's HMFruitEffect, unless HitEffectTime is None.
    /// </summary>
    private void SpawnEffect(float duration){
        gameObject.SetActive(true);
        if(HitHideFruit is not null && HitHideFruit.ContainsKey(noteEnum)){
            HitHideFruit[noteEnum].transform.parent.gameObject.SetActive(true);
            HitHideFruit[noteEnum].SetActive(false);
            var effect = Instantiate(HitEffect, HitHideFruit[noteEnum].transform.position, transform.rotation);
            if (effect == null || HitEffectTime == HitEffectTimeType.None)
            {
                return;
            }
            effect.SetActive(true);
            effect.GetComponent<HMFruitEffect>().ShowFruit(noteEnum, duration);
        }
    }

    
}
}
