/*
 * Every 1.5 seconds while enabled, picks a random whole number from 10 to 999, sizes the runtime
 * particle text by it, regenerates that text and replays the particles. Disabling stops the repeat
 * and clears the particles.
 */
using UnityEngine;

namespace CartoonFX
{
    public class CFXR_Demo_RandomText : MonoBehaviour
    {
        public ParticleSystem partSystem;
        public CFXR_ParticleText_Runtime runtimeParticleText;

        private void OnEnable()
        {
            InvokeRepeating("SetRandomText", 0, 1.5f);
        }

        private void OnDisable()
        {
            CancelInvoke("SetRandomText");
            partSystem.Clear(true);
        }

        private void SetRandomText()
        {
            int i = Random.Range(10, 1000);
            // The number scales the text size: 10 gives about 0.805 and 999 gives about 1.3.
            runtimeParticleText.size = Mathf.Lerp(0.8f, 1.3f, i / 1000f);
            string rdt = i.ToString();
            runtimeParticleText.GenerateText(rdt);
            partSystem.Play(true);
        }
    }
}
