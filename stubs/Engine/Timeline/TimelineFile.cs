// Stand-in of Unity's timeline asset files: AssetLoader reads a .playable file written in this plain-text format
// (instead of Unity's YAML) into a TimelineAsset. Values use the syntax of Prefab.cs, except @node references: a
// timeline can't point at scene objects; clips reach them through ExposedReference names that the director's
// exposedReferences resolve, and tracks are bound to them by the director's bindings (by track name).
//
//   # a comment
//   frameRate = 30                  timeline settings (frameRate, durationMode BasedOnClips|FixedLength,
//   durationMode = BasedOnClips     fixedDuration) before the first track
//   track HMAScriptPlayableTrack "Games"     a track: its type (full or unique short name), then its name
//     muted = false                          a field of the track, indented under it
//     clip HMAScriptPlayableAsset start=7.7 duration=2.3 name="Fruit"   a clip: its asset type, start and duration
//                                            in seconds (also clipIn=, timeScale=, name= the display name)
//       gameEnum = HMA_FruitFactory          a field of the clip's asset, indented under the clip
//       hmaTransform = { exposedName = "GameParent" }
//     marker SignalEmitter time=3            a marker on the track (fields below it)
//       asset = <Assets/Resource/RuntimeRes/Common/Signals/Start.signal>
//   marker SignalEmitter time=0              a marker outside any track goes on the timeline's marker track,
//     asset = <...>                          whose notifications go to the director's own GameObject
// A SignalAsset is a .signal file (its text is ignored, its file name is the signal's name); a SignalReceiver on the
// bound object (prefab: signal = <...signal>, reaction += @node:Type.Method) runs its UnityEvent when a SignalEmitter
// with that signal is passed during playback.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public static class TimelineFile
    {
        sealed class Block
        {
            public int indent;
            public object target;
        }

        static readonly Regex Field = new Regex(@"^[A-Za-z_]\w*\s*=");
        static readonly Regex Argument = new Regex(@"(\w+)\s*=\s*(""(?:[^""\\]|\\.)*""|\S+)");

        public static TimelineAsset Load(string fullPath, string assetPath)
        {
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            timeline.name = Path.GetFileNameWithoutExtension(fullPath);
            var blocks = new System.Collections.Generic.List<Block> { new Block { indent = -1, target = timeline } };
            var lines = File.ReadAllLines(fullPath);
            for (int i = 0; i < lines.Length; i++)
            {
                var raw = lines[i];
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                int indent = raw.Length - raw.TrimStart().Length;
                blocks.RemoveAll(b => b.indent >= indent);
                var owner = blocks[blocks.Count - 1].target;
                try
                {
                    if (Field.IsMatch(line))
                    {
                        int eq = line.IndexOf('=');
                        SetField(owner, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
                        continue;
                    }
                    int space = line.IndexOf(' ');
                    var keyword = space < 0 ? line : line.Substring(0, space);
                    var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
                    object opened = keyword switch
                    {
                        "track" => ReadTrack(owner, rest),
                        "clip" => ReadClip(owner, rest),
                        "marker" => ReadMarker(owner, rest),
                        _ => throw new InvalidDataException($"expected track, clip, marker or field = value, not '{keyword}'")
                    };
                    blocks.Add(new Block { indent = indent, target = opened });
                }
                catch (Exception e)
                {
                    throw new InvalidDataException($"{assetPath}:{i + 1}: {(e is TargetInvocationException t ? t.InnerException : e).Message}", e);
                }
            }
            return timeline;
        }

        static object ReadTrack(object owner, string rest)
        {
            if (!(owner is TimelineAsset timeline)) throw new InvalidDataException("a track must not be indented under another block");
            var (typeName, tail) = SplitFirst(rest);
            var type = FindType(typeName, typeof(TrackAsset));
            var name = tail.StartsWith("\"") ? Unquote(tail) : tail;
            return timeline.CreateTrack(type, name.Length == 0 ? null : name);
        }

        static object ReadClip(object owner, string rest)
        {
            if (!(owner is TrackAsset track)) throw new InvalidDataException("a clip must be indented under a track");
            var (typeName, tail) = SplitFirst(rest);
            var type = FindType(typeName, typeof(IPlayableAsset));
            var asset = (Object)Create(type);
            var clip = new TimelineClip { asset = asset, displayName = type.Name };
            foreach (Match m in Argument.Matches(tail))
            {
                var value = m.Groups[2].Value;
                switch (m.Groups[1].Value)
                {
                    case "start": clip.start = Number(value); break;
                    case "duration": clip.duration = Number(value); break;
                    case "clipIn": clip.clipIn = Number(value); break;
                    case "timeScale": clip.timeScale = Number(value); break;
                    case "name": clip.displayName = value.StartsWith("\"") ? Unquote(value) : value; break;
                    default: throw new InvalidDataException($"unknown clip setting {m.Groups[1].Value} (start, duration, clipIn, timeScale, name)");
                }
            }
            asset.name = clip.displayName;
            track.AddClip(clip);
            return asset;
        }

        static object ReadMarker(object owner, string rest)
        {
            TrackAsset track = owner as TrackAsset;
            if (owner is TimelineAsset timeline)
            {
                timeline.CreateMarkerTrack();
                track = timeline.markerTrack;
            }
            if (track == null) throw new InvalidDataException("a marker goes under a track or at the top level");
            var (typeName, tail) = SplitFirst(rest);
            var type = FindType(typeName, typeof(IMarker));
            var marker = (IMarker)Create(type);
            if (marker is Object o) o.name = type.Name;
            foreach (Match m in Argument.Matches(tail))
            {
                if (m.Groups[1].Value != "time") throw new InvalidDataException($"unknown marker setting {m.Groups[1].Value} (time)");
                marker.time = Number(m.Groups[2].Value);
            }
            track.AddMarker(marker);
            return marker;
        }

        static void SetField(object target, string name, string text)
        {
            if (target is TimelineAsset timeline && (name == "frameRate" || name == "fps"))
            {
                timeline.editorSettings.frameRate = Number(text);
                return;
            }
            if (text.StartsWith("@")) throw new InvalidDataException("a timeline can't reference scene objects: use an ExposedReference name or a director binding");
            var member = FindMember(target.GetType(), name) ?? throw new InvalidDataException($"{target.GetType().Name} has no field {name}");
            var type = member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;
            var value = new Prefab.ValueReader(text, null).Read(type);
            if (member is FieldInfo field) field.SetValue(target, value);
            else ((PropertyInfo)member).SetValue(target, value);
        }

        static MemberInfo FindMember(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, flags);
                if (f != null) return f;
                var p = t.GetProperty(name, flags);
                if (p != null && p.CanWrite) return p;
            }
            return null;
        }

        static Type FindType(string name, Type expected)
        {
            var type = Prefab.FindType(name) ?? throw new InvalidDataException($"unknown type {name}");
            if (!expected.IsAssignableFrom(type) || type.IsAbstract) throw new InvalidDataException($"{name} is not a {expected.Name}");
            return type;
        }

        static object Create(Type type) => typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : Activator.CreateInstance(type, true);

        static (string, string) SplitFirst(string s)
        {
            int space = s.IndexOf(' ');
            return space < 0 ? (s, "") : (s.Substring(0, space), s.Substring(space + 1).Trim());
        }

        static string Unquote(string s) => (string)new Prefab.ValueReader(s, null).Read(typeof(string));

        static double Number(string s) => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
    }
}
