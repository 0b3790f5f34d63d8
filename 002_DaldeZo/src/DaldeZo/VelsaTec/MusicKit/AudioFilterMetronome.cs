/*
 * Synthesizes a metronome click by adding a decaying sine to the audio buffer of the AudioSource
 * on its GameObject, and reports each beat and sub-beat to the main thread. OnAudioFilterRead runs
 * on the audio thread and schedules beats at absolute sample positions taken from
 * AudioSettings.dspTime. It publishes a BroadMetronomeData with a flag, and Update turns that flag
 * into an EventCenter broadcast. Start sets sampleRate, so it must run before Begin.
 */
using DaldeZo.VelsaTec.Common.Manager;
using UnityEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
    /// <summary>
    /// isStrong marks the first beat of a bar and index is the zero-based beat within it; sub-beats
    /// carry isFirstInTypes false and repeat the values of the beat they follow.
    /// </summary>
    public class BroadMetronomeData
    {
        public bool isStrong;
        public int index;
        /// <summary>
        /// for human
        /// </summary>
        public bool isFirstInTypes;

    }

    public class AudioFilterMetronome : MonoBehaviour
    {
        public AudioSource audioSource;

        public double bpm = 140.0F;
        public float gain = 0.5F;
        public int signatureHi = 4;
        public int signatureLo = 4;
        public int rhythmType = 4;
        /// <summary>
        /// Next beatProgress entry to fire; any value below 1, including the initial -1, means no
        /// sub-beat is pending.
        /// </summary>
        private int curIndex = -1;


        private double nextTick = 0.0F;
        private float amp = 0.0F;
        private float phase = 0.0F;
        private double sampleRate = 0.0F;
        private int accent;
        public bool running = false;
        private double startTick;

        // The audio thread publishes a new object per event, then sets the flag (volatile, so the
        // object is complete when Update sees the flag); a broadcast object is never written again.
        BroadMetronomeData broadData;
        volatile bool needBroad = false;
        float[] beatProgress;
        double nextBeatTick;

        private void Start()
        {
            sampleRate = AudioSettings.outputSampleRate;
            broadData = new BroadMetronomeData();

            SetBPM(bpm);
        }

        public void Begin()
        {
            accent = 0;
            startTick = AudioSettings.dspTime;
            // Both schedules start at the current DSP sample, so the first buffer after Begin
            // fires a beat at once.
            nextTick = startTick * sampleRate;
            nextBeatTick = startTick * sampleRate;
            curIndex = -1;

            running = true;
            audioSource.Play();
        }

        public void Stop()
        {
            running = false;
            audioSource.Stop();
        }

        public void SetRhythmTempo(int tempo)
        {
            this.rhythmType = tempo;
        }

        public void SetRhythmTypeProgress(float[] progress)
        {
            beatProgress = progress;
        }

        public void SetBPM(double value)
        {
            bpm = value;
        }

        public void SetHi(int hi)
        {
            this.signatureHi = hi;
        }
        public void SetLow(int low)
        {
            this.signatureLo = low;
        }

        void OnAudioFilterRead(float[] data, int channels)
        {
            if (!running)
                return;

            // Example: 48000 Hz at 140 bpm gives about 20571.4 samples per beat.
            double samplesPerTick = sampleRate * 60.0F / bpm;
            //判断是否是强拍

            double sample = AudioSettings.dspTime * sampleRate;
            int dataLen = data.Length / channels;

            for (int n = 0; n < dataLen; n++)
            {
                float x = gain * amp * Mathf.Sin(phase);

                int i = 0;
                while (i < channels)
                {
                    data[n * channels + i] += x;
                    i++;
                }


                double curSampleTick = sample + n;

                if (curSampleTick >= nextTick)
                {

                    //change beat type
                    if(beatProgress != null&&beatProgress.Length>1)
                    {
                        curIndex = 1;
                        // Entry 0 is the beat itself; [0, 0.5] schedules one sub-beat half a beat
                        // later.
                        nextBeatTick = curSampleTick + (samplesPerTick * beatProgress[curIndex]);
                    }

                    //对齐下一拍
                    nextTick += samplesPerTick;

                    amp = 1.0F;

                    // With signatureHi 4, beats report index 0,1,2,3,0,... The first beat after
                    // Begin has amp 1, and each later return to accent 1 doubles amp.
                    if (++accent > signatureHi)
                    {
                        accent = 1;
                        amp *= 2.0F;
                    }

                    broadData = new BroadMetronomeData { isFirstInTypes = true, isStrong = accent <= 1, index = accent - 1 };
                    needBroad = true;
                }

                // Sub-beats between beats; reaching the array end sets curIndex to 0, which stops
                // sub-beats until the next beat resets it to 1. An array cleared or shortened while
                // a sub-beat is pending ends them the same way, and the rest of the buffer goes on.
                if (curIndex >= 1 && curSampleTick >= nextBeatTick && (beatProgress == null || curIndex >= beatProgress.Length))
                    curIndex = 0;//end

                // Steps by the difference of fractions, so [0, 0.25, 0.5, 0.75] fires at a
                // quarter, a half and three quarters of a beat. Sub-beats only raise an event and
                // leave amp alone, so they add no click.
                if (curIndex >= 1 && curSampleTick >= nextBeatTick)
                {
                    float lastprogress = beatProgress[curIndex];

                    curIndex++;
                    if (curIndex == beatProgress.Length)//end
                        curIndex = 0;
                    else
                        nextBeatTick += (samplesPerTick * (beatProgress[curIndex] - lastprogress));

                    broadData = new BroadMetronomeData { isFirstInTypes = false, isStrong = accent <= 1, index = accent - 1 };
                    needBroad = true;
                }

                // The phase step scales with amp, so the pitch falls as the click fades; at 0.993
                // per sample the amplitude halves in about 99 samples.
                phase += amp * 0.3f;
                amp *= 0.993F;
            }
        }

        /// <summary>
        /// If the audio thread publishes several events between frames, only the newest is
        /// broadcast.
        /// </summary>
        void Update()
        {
            if (!running)
                return;
            if(needBroad)
            {
                needBroad = false;
                //broad
                Singleton<EventCenter>.Instance.Broadcast(EventCenter.EventType.BroadMetronomeData, broadData);
            }
        }
    }

}
