// Example of the Oboe.Clip library doing a caller's part: copies a clip into native memory, plays it on an
// OboeAudioSource with an OboeAudioClipPlayer (play, pause, seek, end of clip, loop, volume, one-shot), shows a
// clip at another rate refused, asks the latency, then records with OboeAudioRecorder. The native side is the
// stand-in liboboeunity.so, which mixes in real time into a null sink, so the waits below are real.
// Usage: dotnet run --project 001_OboeClip/example [-- CLIP.wav|CLIP.ogg [RECORD_SAMPLES]]
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Oboe.Clip;
using UnityEngine;

static class Program
{
    /// <summary>
    /// Returns 1 only when a named clip cannot be loaded; every other path runs the whole sequence
    /// and returns 0, and problems with the source, player or recorder are only printed through
    /// Functional and MalfunctionCode.
    /// </summary>
    static int Main(string[] args)
    {
        AudioClip clip;
        if (args.Length > 0)
        {
            var full = Path.GetFullPath(args[0]);
            // The loader is pointed at the clip's folder and then given only the file name, so a
            // path such as sounds/a.wav loads a.wav from the full path of sounds.
            AssetLoader.ProjectRoot = Path.GetDirectoryName(full);
            clip = AssetLoader.Load<AudioClip>(Path.GetFileName(full));
            if (clip == null)
            {
                Console.Error.WriteLine($"no clip at {full}");
                return 1;
            }
        }
        else clip = Tone("tone440", 48000, 2, 1f, 440);
        // The optional second argument caps how many values the recording loop keeps; int.Parse
        // throws on text that is not a whole number.
        int recordSamples = args.Length > 1 ? int.Parse(args[1]) : 4800;
        Console.WriteLine($"AudioClip '{clip.name}': {clip.frequency} Hz, {clip.channels} channels, {clip.samples} frames, {clip.length:0.000} s");

        var oboeClip = new OboeAudioClip(clip);
        Console.WriteLine($"OboeAudioClip: Functional={oboeClip.Functional} MalfunctionCode={oboeClip.MalfunctionCode} Samples={oboeClip.Samples} Channels={oboeClip.Channels} Frequency={oboeClip.Frequency} Length={oboeClip.Length:0.000} s");

        // The source runs at 48000 Hz, the same rate Tone gives the main clip and the beep; the
        // later 44100 Hz clip differs from it.
        var source = new OboeAudioSource(48000, PerformanceMode.LowLatency, SharingMode.Shared, AudioApi.AAudio, 384, 128);
        Console.WriteLine($"OboeAudioSource: Functional={source.Functional} MalfunctionCode={source.MalfunctionCode} Frequency={source.Frequency}");
        Console.WriteLine($"  Message: {source.Message}");
        Console.WriteLine($"  latency {source.CalculateLatencyMillis():0.000} ms, latency tuner engaged: {source.EngageLatencyTuner()}");

        var player = new OboeAudioClipPlayer(oboeClip);
        Console.WriteLine($"AddAudioPlayer: {source.AddAudioPlayer(player)}, PlayerCount={source.PlayerCount}");
        // Read once so that both seeks below measure back from the same clip length.
        float length = oboeClip.Length;

        player.Play();
        Wait(0.3);
        Show("play, 0.3 s later", player);
        player.Pause();
        float paused = player.Time;
        Wait(0.2);
        Show($"pause at {paused:0.000} s, 0.2 s later", player);
        // Math.Max keeps the seek at 0 for a clip shorter than the offset: a 0.1 s clip would give
        // -0.05 and seeks to 0 instead.
        player.Time = Math.Max(0f, length - 0.15f);
        Show("seek to 0.15 s before the end", player);
        player.Play();
        Wait(0.3);
        Show("play on, 0.3 s later (past the end)", player);
        // Looping is turned on before the seek and Play, so this pass over the end wraps around
        // instead of stopping as the previous step did.
        player.Looping = true;
        player.Time = Math.Max(0f, length - 0.1f);
        player.Play();
        Wait(0.25);
        Show("looping from 0.1 s before the end, 0.25 s later", player);
        player.Volume = 0.5f;
        Show("volume set to 0.5", player);
        player.Stop();
        Show("stop", player);

        // One channel for 0.1 s at 48000 Hz gives 4800 frames.
        var beep = new OboeAudioClip(Tone("beep", 48000, 1, 0.1f, 880));
        source.PlayOneShot(beep);
        Console.WriteLine($"PlayOneShot of a 0.1 s beep: PlayerCount={source.PlayerCount}");
        Wait(0.3);
        Console.WriteLine($"  0.3 s later: PlayerCount={source.PlayerCount} (the finished one-shot left the list)");

        // 0.5 s at 44100 Hz gives 22050 frames.
        var other = new OboeAudioClip(Tone("tone44k", 44100, 1, 0.5f, 440));
        var otherPlayer = new OboeAudioClipPlayer(other);
        Console.WriteLine($"AddAudioPlayer of a {other.Frequency} Hz clip: {source.AddAudioPlayer(otherPlayer)}, PlayerCount={source.PlayerCount}");

        // Teardown order: the player leaves the source, then the player and its clip are disposed,
        // then the second pair, and the source last.
        source.RemoveAudioPlayer(player);
        player.Dispose();
        oboeClip.Dispose();
        Console.WriteLine($"after Remove/Dispose: PlayerCount={source.PlayerCount}, player {player.MalfunctionCode}, clip {oboeClip.MalfunctionCode} (Functional={oboeClip.Functional})");
        otherPlayer.Dispose();
        other.Dispose();
        source.DisengageLatencyTuner();
        source.Dispose();
        Console.WriteLine($"OboeAudioSource disposed: {source.MalfunctionCode}");

        var recorder = new OboeAudioRecorder(48000);
        Console.WriteLine($"OboeAudioRecorder: Functional={recorder.Functional} MalfunctionCode={recorder.MalfunctionCode} ChannelCount={recorder.ChannelCount}");
        Console.WriteLine($"  Message: {recorder.Message}");
        var buffer = new float[960];
        int total = 0;
        double sum = 0, peak = 0;
        var clock = Stopwatch.StartNew();
        // Stops at the requested count or as soon as the recorder reports that it is not
        // Functional.
        while (total < recordSamples && recorder.Functional)
        {
            // The last read is cut to what is still wanted: with 4800 requested and 4320 already
            // kept, a full read of 960 keeps only 480.
            int n = Math.Min(recorder.Read(buffer), recordSamples - total);
            for (int i = 0; i < n; i++)
            {
                sum += buffer[i] * buffer[i];
                peak = Math.Max(peak, Math.Abs(buffer[i]));
            }
            total += n;
        }
        // The total check avoids dividing by zero when nothing was read.
        Console.WriteLine($"  read {total} samples in {clock.Elapsed.TotalMilliseconds:0} ms: peak {peak:0.000}, rms {(total > 0 ? Math.Sqrt(sum / total) : 0):0.000}");
        recorder.Dispose();
        Console.WriteLine($"OboeAudioRecorder disposed: {recorder.MalfunctionCode}");
        return 0;
    }

    /// <summary>
    /// Blocks the calling thread for real time, so the player's Time can move between Show calls.
    /// </summary>
    static void Wait(double seconds) => Thread.Sleep(TimeSpan.FromSeconds(seconds));

    static void Show(string step, OboeAudioClipPlayer p) =>
        Console.WriteLine($"  {step}: Playing={p.Playing} Time={p.Time:0.000} s Looping={p.Looping} Volume={p.Volume:0.00}");

    /// <summary>A sine tone made as a Unity caller would: AudioClip.Create and SetData.</summary>
    static AudioClip Tone(string name, int rate, int channels, float seconds, float hz)
    {
        // The frame count is truncated; for example, 2 s at 48000 Hz gives 96000.
        int frames = (int)(rate * seconds);
        var data = new float[frames * channels];
        // i / channels is integer division and gives the frame index, so every channel of a frame
        // gets the same value: in stereo, i 0 and 1 are frame 0 and i 2 and 3 are frame 1; the
        // peak amplitude is 0.5.
        for (int i = 0; i < data.Length; i++) data[i] = 0.5f * MathF.Sin(2 * MathF.PI * hz * (i / channels) / rate);
        var clip = AudioClip.Create(name, frames, channels, rate, false);
        clip.SetData(data, 0);
        return clip;
    }
}
