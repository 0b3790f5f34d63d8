/*
 * Flashes four images on each beat. SwitchState snaps them to the weak or strong palette and
 * restarts reusable DOTween sequences that tween them toward NoneStateColor over one beat. Init
 * must run before Stop or SwitchState, since both use the sequence arrays it builds, and the beat
 * length is fixed into the tweens when Init runs. Stop pauses everything, restores the none colors
 * and blocks SwitchState until the next Init.
 */
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;
namespace DaldeZo.VelsaTec
{
    public class MetronomeStrongCutWeakSpine : YoYoSwayBase
    {
        /// <summary>
        /// SwitchState leaves the images untouched for None.
        /// </summary>
        public enum State
        {
            None,
            Weak,
            Strong,
        }

        /// <summary>
        /// The color arrays below are matched to CycleImgs by index and need at least as many
        /// entries.
        /// </summary>
        public Image[] CycleImgs = new Image[4];
        public Image Cycle0;
        public Image Cycle1;
        public Image Cycle2;
        public Image Cycle3;
        public Color[] NoneStateColor = new Color[4];
        public Color[] WeakStateColor = new Color[4];
        public Color[] StrongStateColor = new Color[4];

        private Sequence[] toWeakStateColorSeqs;
        private Sequence[] toStrongStateColorSeqs;
        private bool isStop;

        public override void Init(int bpm)
        {
            isStop = false;
            // One beat in seconds, e.g. 120 BPM gives 60 / 120 = 0.5.
            float duraTime = GetBeatUnitDurationTime(bpm);
            for (int i = 0; i < CycleImgs.Length; i++)
            {
                CycleImgs[i].color = NoneStateColor[i];
            }
            // The sequences of an earlier Init are killed before they are remade, so none stays in
            // DOTween or fights the new ones over the images.
            for (int i = 0; toWeakStateColorSeqs != null && i < toWeakStateColorSeqs.Length; i++)
            {
                toWeakStateColorSeqs[i].Kill();
                toStrongStateColorSeqs[i].Kill();
            }
            toWeakStateColorSeqs = new Sequence[CycleImgs.Length];
            for (int i = 0; i < toWeakStateColorSeqs.Length; i++)
            {
                toWeakStateColorSeqs[i] = DOTween.Sequence();
                toWeakStateColorSeqs[i].Append(CycleImgs[i].DOColor(NoneStateColor[i], duraTime));
                // Autokill is off so a finished sequence is kept and can be restarted on each
                // later beat. Pause keeps it from playing when it is created.
                toWeakStateColorSeqs[i].SetAutoKill(false);
                toWeakStateColorSeqs[i].Pause();
            }

            toStrongStateColorSeqs = new Sequence[CycleImgs.Length];
            for (int i = 0; i < toStrongStateColorSeqs.Length; i++)
            {
                toStrongStateColorSeqs[i] = DOTween.Sequence();
                toStrongStateColorSeqs[i].Append(CycleImgs[i].DOColor(NoneStateColor[i], duraTime));
                toStrongStateColorSeqs[i].SetAutoKill(false);
                toStrongStateColorSeqs[i].Pause();
            }
        }

        public override void Stop()
        {
            // Set first so any SwitchState that arrives after Stop is ignored.
            isStop = true;
            for (int i = 0; i < toWeakStateColorSeqs.Length; i++)
            {
                toWeakStateColorSeqs[i].Pause();
            }
            for (int i = 0; i < toStrongStateColorSeqs.Length; i++)
            {
                toStrongStateColorSeqs[i].Pause();
            }
            for (int i = 0; i < CycleImgs.Length; i++)
            {
                CycleImgs[i].color = NoneStateColor[i];
            }
        }

        public void SwitchState(State state)
        {
            if (isStop)
                return;
            switch (state)
            {
                case State.Weak:
                    for (int i = 0; i < CycleImgs.Length; i++)
                    {
                        CycleImgs[i].color = WeakStateColor[i];
                    }
                    // The strong sequences are paused so only the weak set drives the images until
                    // the next switch.
                    for (int i = 0; i < toStrongStateColorSeqs.Length; i++)
                    {
                        toStrongStateColorSeqs[i].Pause();
                    }
                    for (int i = 0; i < toWeakStateColorSeqs.Length; i++)
                    {
                        toWeakStateColorSeqs[i].Restart();
                    }
                    break;
                case State.Strong:
                    for (int i = 0; i < CycleImgs.Length; i++)
                    {
                        CycleImgs[i].color = StrongStateColor[i];
                    }
                    for (int i = 0; i < toWeakStateColorSeqs.Length; i++)
                    {
                        toWeakStateColorSeqs[i].Pause();
                    }
                    for (int i = 0; i < toStrongStateColorSeqs.Length; i++)
                    {
                        toStrongStateColorSeqs[i].Restart();
                    }
                    break;
                default:
                    break;
            }
        }

        private float GetBeatUnitDurationTime(int bpm)
        {
            return 60.0f / (float)bpm;
        }
    }
}
