/*
 * Animates a metronome character. A line swings between -40 and 40 degrees around z at the beat
 * interval, a label shows the BPM, and a Spine character with a speech bubble plays dialog. Init
 * from a note uses the note's beat-unit duration as the time for one sweep. Init can be called
 * again while running, and the swing then restarts from the side the line currently leans toward.
 * PlayDialog plays the audio, switches to the talking animation and pops the bubble in. When the
 * audio completes, the character returns to idle and the bubble scales away.
 */
using DG.Tweening;
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.MusicKit;
using Spine.Unity;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec.UI
{
    public class RhythmTrainerMetronome : MonoBehaviour
    {
        public SkeletonGraphic spine;
        public GameObject PopParent;
        public RectTransform PopBgRt;
        public RectTransform PopIconParent;
        public TextMeshProUGUI ContentText;
        public RectTransform PopIcon;
        public RectTransform PopIconPos;

        [SerializeField] private Transform line;
        [SerializeField] private TextMeshProUGUI bpm;

        private Vector3 minRotation;
        private Vector3 maxRotation;
        private float tempInterval;
        private float min = -40;
        private float max = 40;
        private float popScaleDur = 0.5f;
        private bool isRunning;

        private const string idleAnimName = "IDLE";
        private const string sayAnimName = "Say";


        private void Awake()
        {
            // The swing limits are built here, so Init relies on Awake having run first.
            minRotation = new Vector3(0, 0, min);
            maxRotation = new Vector3(0, 0, max);
            PopParent.SetActive(false);
        }


        private void Start()
        {
            SetSpineAnim(idleAnimName);
        }

        public void Init(HMNoteInfo note, HMMeasureAttributes attr, bool autoBegin = false)
        {
            bpm.text = attr.bpm.ToString();
            var interval = note.GetBeatUnitDurationTime();
            Init(interval, autoBegin);
        }

        public void Init(float interval = 1, bool autoBegin = false)
        {
            // Stops any running swing so that a new Init does not stack tweens.
            line.DOKill();
            if (line != null)
            {
                var begin = maxRotation;
                var end = minRotation;
                if (isRunning)
                {
                    var euler = line.eulerAngles;
                    // eulerAngles.z lies in 0..360 and is mapped to -180..180; for example, 350
                    // becomes -10. A positive angle starts at 40 and swings to -40, while zero or
                    // negative starts at -40.
                    var zAngle = euler.z > 180 ? euler.z - 360 : euler.z;
                    if (zAngle > 0)
                    {
                        begin = maxRotation;
                        end = minRotation;
                    }
                    else
                    {
                        begin = minRotation;
                        end = maxRotation;
                    }
                }
                else
                {
                    // On the first call the line is placed at -40, but begin stays at 40, so
                    // autoBegin makes it jump to 40 before swinging.
                    isRunning = true;
                    line.localRotation = Quaternion.Euler(minRotation);
                }

                tempInterval = interval;
                // The interval is seconds per one-way sweep. Without autoBegin the line stays
                // where it is.
                if (autoBegin)
                {
                    StartSwing(begin, end, tempInterval);
                }
            }
        }

        private void StartSwing(Vector3 begin, Vector3 end, float interval)
        {
            if (line != null)
            {
                line.rotation = Quaternion.Euler(begin);
                // Loops forever, back and forth. For example, an interval of 0.5 gives half a
                // second per side and one full cycle per second.
                line.DORotate(end, interval).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
            }
        }

        public void PlayDialog(DialogData data)
        {
            // Assigning OnComplete replaces any earlier handler, and it is set before Play.
            data.dialogAudio.OnComplete = () =>
            {
                SetSpineAnim(idleAnimName);
                HidePop();
            };
            data.dialogAudio.Play();
            SetSpineAnim(sayAnimName);
            ShowPopContent(data.dialogContent);
        }

        private void SetSpineAnim(string animName)
        {
            // Track 0 is cleared and the new animation loops on it.
            spine.AnimationState.ClearTrack(0);
            spine.AnimationState.SetAnimation(0, animName, true);
        }

        public void ShowPopContent(string content)
        {
            ContentText.text = content;
            PopParent.SetActive(true);
            StartCoroutine(IconSetPosCoro());
        }


        private IEnumerator IconSetPosCoro()
        {
            // The bubble is hidden at zero scale, and one frame passes before PopSetPos reads its
            // height after the new text.
            PopBgRt.localScale = Vector3.zero;
            PopIconParent.localScale = Vector3.zero;
            yield return null;
            PopSetPos();
            PopIcon.transform.position = PopIconPos.transform.position;
            PopBgRt.DOScale(Vector3.one, popScaleDur);
            PopIconParent.DOScale(Vector3.one, popScaleDur);
        }


        private void HidePop()
        {
            PopBgRt.DOScale(Vector3.zero, popScaleDur);
            PopIconParent.DOScale(Vector3.zero, popScaleDur);
        }

        private void PopSetPos()
        {
            var popHeight = PopBgRt.rect.height;
            // Maps the height linearly: 80 gives a y of 323.6 and 393 gives 411.6. For example, a
            // height of 236.5 gives 44 + 323.6 = 367.6.
            var yOffset = (popHeight - 80) / (393 - 80) * 88;
            var yValue = yOffset + 323.6f;
            PopBgRt.anchoredPosition = new Vector2(PopBgRt.anchoredPosition.x, yValue);
            // The icon layer copies the bubble's position and size so that the two overlap
            // exactly.
            PopIconParent.anchoredPosition = PopBgRt.anchoredPosition;
            PopIconParent.sizeDelta = PopBgRt.sizeDelta;
        }

        public class DialogData
        {
            public TeltavikAudioSource dialogAudio;
            public string dialogContent;
        }
    }
}
