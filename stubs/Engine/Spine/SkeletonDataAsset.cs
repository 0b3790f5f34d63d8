// Stand-in of spine-unity's SkeletonDataAsset: placeholder skeleton data read from a plain-text NAME_SkeletonData.asset.
//
// The placeholder lists what the code plays, one entry a line ('#' starts a comment; a NAME holding spaces is
// written "quoted"):
//   animation NAME DURATION     an animation and its length in seconds, e.g.  animation idle 1.5
//   skin NAME                   a skin besides "default" (which always exists)
//   mix FROM TO DURATION        the mix time when animation TO replaces FROM on a track
//   defaultMix DURATION         the mix time of every other pair (0 when absent)
// A prefab names it as a field value: skeletonDataAsset = <Assets/.../NAME_SkeletonData.asset>.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        public float defaultMix;
        public string[] fromAnimation = new string[0];
        public string[] toAnimation = new string[0];
        public float[] duration = new float[0];
        [NonSerialized] SkeletonData skeletonData;
        [NonSerialized] AnimationStateData stateData;
        [NonSerialized] string source = "";

        /// <summary>Reads the placeholder file at fullPath (assetPath is for messages).</summary>
        internal static SkeletonDataAsset Load(string fullPath, string assetPath)
        {
            var asset = CreateInstance<SkeletonDataAsset>();
            asset.source = assetPath;
            asset.skeletonData = Parse(File.ReadAllLines(fullPath), assetPath, asset);
            asset.skeletonData.Name = Path.GetFileNameWithoutExtension(assetPath).Replace("_SkeletonData", "");
            return asset;
        }

        static SkeletonData Parse(string[] lines, string file, SkeletonDataAsset asset)
        {
            var data = new SkeletonData();
            data.DefaultSkin = new Skin("default");
            data.Skins.Add(data.DefaultSkin);
            var from = new List<string>();
            var to = new List<string>();
            var durations = new List<float>();
            for (int i = 0; i < lines.Length; i++)
            {
                var words = Split(lines[i]);
                if (words.Count == 0) continue;
                string Where() => $"{file}:{i + 1}";
                float Number(string s) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) && f >= 0
                    ? f : throw new InvalidDataException($"{Where()}: '{s}' is not a duration in seconds");
                void Expect(int n)
                {
                    if (words.Count != n) throw new InvalidDataException($"{Where()}: '{words[0]}' takes {n - 1} value(s)");
                }
                switch (words[0])
                {
                    case "animation":
                        Expect(3);
                        if (data.FindAnimation(words[1]) != null) throw new InvalidDataException($"{Where()}: animation {words[1]} listed twice");
                        data.Animations.Add(new Animation(words[1], Number(words[2])));
                        break;
                    case "skin":
                        Expect(2);
                        if (data.FindSkin(words[1]) == null) data.Skins.Add(new Skin(words[1]));
                        break;
                    case "mix":
                        Expect(4);
                        from.Add(words[1]);
                        to.Add(words[2]);
                        durations.Add(Number(words[3]));
                        break;
                    case "defaultMix":
                        Expect(2);
                        asset.defaultMix = Number(words[1]);
                        break;
                    default:
                        throw new InvalidDataException($"{Where()}: unknown entry '{words[0]}'");
                }
            }
            foreach (var n in from.Concat(to))
                if (data.FindAnimation(n) == null) throw new InvalidDataException($"{file}: mix names animation {n}, which is not listed");
            asset.fromAnimation = from.ToArray();
            asset.toAnimation = to.ToArray();
            asset.duration = durations.ToArray();
            return data;
        }

        static List<string> Split(string line)
        {
            var words = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line)
            {
                if (c == '"') { quoted = !quoted; any = true; continue; }
                if (!quoted && c == '#') break;
                if (!quoted && char.IsWhiteSpace(c))
                {
                    if (any) words.Add(sb.ToString());
                    sb.Clear();
                    any = false;
                    continue;
                }
                sb.Append(c);
                any = true;
            }
            if (any) words.Add(sb.ToString());
            return words;
        }

        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (skeletonData == null && !quiet) Debug.LogError($"Skeleton data of {name} is missing ({source}).");
            return skeletonData;
        }

        /// <summary>Built on first use from defaultMix and the fromAnimation/toAnimation/duration pairs.</summary>
        public AnimationStateData GetAnimationStateData()
        {
            if (stateData != null) return stateData;
            var data = GetSkeletonData(false);
            if (data == null) return null;
            var state = new AnimationStateData(data) { DefaultMix = defaultMix };
            for (int i = 0; i < fromAnimation.Length; i++)
                state.SetMix(fromAnimation[i], toAnimation[i], duration[i]);
            return stateData = state;
        }
    }
}
