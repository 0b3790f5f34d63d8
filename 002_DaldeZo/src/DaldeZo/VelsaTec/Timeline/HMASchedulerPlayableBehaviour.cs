/*
 * A mixer behaviour for the HMA track. It walks the track's clips in order alongside its inputs,
 * pairing clip i with input port i. For each clip it picks between loading and opening that clip's
 * behaviour by comparing director time with the clip start.
 */
using System.Collections.Generic;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace DaldeZo.VelsaTec.Timeline
{
    // Loads each HMA clip before it starts and opens it once the director reaches it
    public sealed class HMASchedulerPlayableBehaviour : PlayableBehaviour
    {
        private IEnumerable<TimelineClip> m_Clips;
        private PlayableDirector m_Director;

        internal PlayableDirector director
        {
            get { return m_Director; }
            set { m_Director = value; }
        }

        internal IEnumerable<TimelineClip> clips
        {
            get { return m_Clips; }
            set { m_Clips = value; }
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            if (m_Clips == null)
            {
                return;
            }

            int inputPort = 0;
            foreach (var clip in m_Clips)
            {
                var scriptPlayable = (ScriptPlayable<HMAPlayableBehaviour>)playable.GetInput(inputPort);
                var behaviour = scriptPlayable.GetBehaviour();
                if (behaviour != null)
                {
                    // At or before the start, LoadHMA is called every frame and its own guards
                    // drop the repeats. LoadHMA may also move clip.start, and this comparison then
                    // uses the new value.
                    if (m_Director.time <= clip.start)
                    {
                        behaviour.LoadHMA(clip);
                    }
                    else
                    {
                        behaviour.OpenHMA();
                    }
                }
                inputPort++;
            }
        }
    }
}
