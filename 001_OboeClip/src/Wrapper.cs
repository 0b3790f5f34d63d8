/*
 * Declares the cdecl entry points of the native "oboeunity" library that the wrapper classes call.
 * Each native object follows the same life cycle: a Ctor returns an opaque handle, later calls
 * take that handle as their first argument, and a Dtor destroys it. bool parameters and results
 * use default P/Invoke marshaling, which passes a 4-byte integer.
 */
using System;
using System.Runtime.InteropServices;

namespace Oboe.Clip
{
    // ReSharper disable once InconsistentNaming
    public static class Wrapper
    {
        // OboeAudioSource

        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr OboeAudioSource_Ctor();
        
        /// <summary>
        /// Configures a source made by Ctor. The wrapper treats a result of 0 as success and any
        /// other value as failure. It reads the message pointer as a text buffer that the native
        /// side fills.
        /// </summary>
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 OboeAudioSource_Create(
            IntPtr oboeAudioSource,
            Int32 sampleRate,
            PerformanceMode performanceMode,
            SharingMode sharingMode,
            AudioApi audioApi,
            IntPtr message,
            int bufferSize,
            int rendererLimit);
        
        /// <summary>
        /// Called only from Dispose, once per object because of the Functional guard.
        /// </summary>
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern void OboeAudioSource_Dtor(IntPtr oboeAudioSource);

        /// <summary>
        /// Registers a renderer handle with the source for mixing; RemoveRenderer takes the same
        /// pair of handles.
        /// </summary>
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern void OboeAudioSource_AddRenderer(IntPtr oboeAudioSource, IntPtr oboeAudioClipRenderer);

        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern void OboeAudioSource_RemoveRenderer(IntPtr oboeAudioSource, IntPtr oboeAudioClipRenderer);

        /// <summary>
        /// Number of renderers registered with the source, exposed as PlayerCount.
        /// </summary>
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 OboeAudioSource_GetRendererCount(IntPtr oboeAudioSource);
        
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern double OboeAudioSource_CalculateLatencyMillis(IntPtr oboeAudioSource);
        
        /// <summary>
        /// The result becomes EngageLatencyTuner's return value unchanged.
        /// </summary>
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool OboeAudioSource_EngageLatencyTuner(IntPtr oboeAudioSource);
        
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern void OboeAudioSource_DisengageLatencyTuner(IntPtr oboeAudioSource);

        // OboeAudioClip

        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr OboeAudioClip_Ctor();
        
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern void OboeAudioClip_Dtor(IntPtr oboeAudioClip);

        /// <summary>
        /// Sizes the clip's sample buffer from frames and channels; Load then writes frames times
        /// channels floats into it.
        /// </summary>
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern void OboeAudioClip_Alloc(IntPtr oboeAudioClip, Int32 frames, Int32 channels);

        /// <summary>
        /// Read by the Samples property as a frame count.
        /// </summary>
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 OboeAudioClip_GetFrames(IntPtr oboeAudioClip);

        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 OboeAudioClip_GetChannels(IntPtr oboeAudioClip);

        /// <summary>
        /// Pointer to the interleaved float buffer set up by Alloc; Load writes into it at byte
        /// offsets.
        /// </summary>
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr OboeAudioClip_GetBuffer(IntPtr oboeAudioClip);

        /// <summary>
        /// Frees the buffer from Alloc while the handle stays valid for another Alloc.
        /// </summary>
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern void OboeAudioClip_Free(IntPtr oboeAudioClip);

        // OboeAudioClipRenderer

        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr OboeAudioClipRenderer_Ctor(
            IntPtr oboeAudioClip, bool rendering = false, bool looping = false, bool oneShot = false);
        
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern void OboeAudioClipRenderer_Dtor(IntPtr oboeAudioClipRenderer);
        
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern void OboeAudioClipRenderer_SetLooping(IntPtr oboeAudioClipRenderer, bool looping);

        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool OboeAudioClipRenderer_GetLooping(IntPtr oboeAudioClipRenderer);

        /// <summary>
        /// Rendering is what the player exposes as Playing.
        /// </summary>
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern void OboeAudioClipRenderer_SetRendering(IntPtr oboeAudioClipRenderer, bool rendering);
        
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool OboeAudioClipRenderer_GetRendering(IntPtr oboeAudioClipRenderer);
        
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr OboeAudioClipRenderer_GetAudioClip(IntPtr oboeAudioClipRenderer);

        /// <summary>
        /// Position in frames; the player's Time setter converts seconds into this value.
        /// </summary>
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern void OboeAudioClipRenderer_SetCurrentFrame(IntPtr oboeAudioClipRenderer, Int32 frame);
        
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 OboeAudioClipRenderer_GetCurrentFrame(IntPtr oboeAudioClipRenderer);
        
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern void OboeAudioClipRenderer_SetVolume(IntPtr oboeAudioClipRenderer, float volume);
        
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern float OboeAudioClipRenderer_GetVolume(IntPtr oboeAudioClipRenderer);

        // OboeAudioRecorder

        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr OboeAudioRecorder_Ctor();
        
        /// <summary>
        /// Opens the recorder at sampleRate and fills the message buffer with text; a nonzero
        /// result is treated as failure.
        /// </summary>
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern int OboeAudioRecorder_Create(IntPtr recorder, Int32 sampleRate, IntPtr message);
        
        /// <summary>
        /// max is a byte count and the result is read as bytes; timeoutNs is in nanoseconds.
        /// </summary>
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern int OboeAudioRecorder_Read(IntPtr recorder, IntPtr buffer, Int32 max, Int32 timeoutNs);

        
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern void OboeAudioRecorder_Dtor(IntPtr recorder);
        
        /// <summary>
        /// Channel count of the captured stream, read through ChannelCount.
        /// </summary>
        [DllImport("oboeunity", CallingConvention = CallingConvention.Cdecl)]
        public static extern int OboeAudioRecorder_ChannelCount(IntPtr recorder);
    }
}
