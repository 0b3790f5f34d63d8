// Stand-in of Cartoon FX Remaster's CFXR_ParticleText_Runtime: lays a text out as letters and sizes the particle burst that shows them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CartoonFX
{
    public class CFXR_ParticleText_Runtime : MonoBehaviour
    {
        public string text = "";
        public float size = 1f;
        /// <summary>Distance between letter centres, in units of size.</summary>
        public float letterSpacing = 0.44f;

        [NonSerialized] readonly List<(char letter, Vector3 offset)> letters = new List<(char, Vector3)>();

        /// <summary>The visible letters of the last text, each with its offset from the centre of the line.</summary>
        public IReadOnlyList<(char letter, Vector3 offset)> Letters => letters;

        /// <summary>
        /// Lays the text out on one line centred on the object (spaces keep their place, no particle) and sets the
        /// ParticleSystem on this GameObject to burst one particle of the given size per letter when it plays.
        /// </summary>
        public void GenerateText(string newText)
        {
            text = newText ?? "";
            letters.Clear();
            float step = letterSpacing * size;
            float start = -(text.Length - 1) * step / 2f;
            for (int i = 0; i < text.Length; i++)
            {
                if (!char.IsWhiteSpace(text[i]))
                {
                    letters.Add((text[i], new Vector3(start + i * step, 0f, 0f)));
                }
            }
            var ps = GetComponent<ParticleSystem>();
            if (ps != null)
            {
                var main = ps.main;
                main.startSize = size;
                main.maxParticles = Mathf.Max(main.maxParticles, letters.Count);
                var emission = ps.emission;
                emission.rateOverTime = 0f;
                emission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)letters.Count) });
            }
        }
    }
}
