/*
 * Wraps a native recorder. The constructor creates it, opens it at a sample rate and keeps any
 * message the native side writes. Read then pulls captured float samples into a managed array
 * through a reusable unmanaged buffer. Off Android, or when create returns a nonzero result,
 * Functional stays false and Read returns 0.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Oboe.Clip
{
    public class OboeAudioRecorder : IDisposable
    {
        public IntPtr Instance { get; private set; }
        
        public bool Functional { get; private set; }
        public MalfunctionCode MalfunctionCode { get; private set; }
        /// <summary>
        /// Text from native creation; on failure, the numeric result code is appended.
        /// </summary>
        public string Message { get; private set; }

        public float Frequency { get; private set; }

        public int ChannelCount => Wrapper.OboeAudioRecorder_ChannelCount(Instance);

        /// <summary>
        /// Float length of nativeBuffer; a Read with an array of a different length frees and
        /// reallocates it.
        /// </summary>
        private int previousBufferSize = 0;
        private IntPtr nativeBuffer;

        public OboeAudioRecorder(int sampleRate = 48000)
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                MalfunctionCode = MalfunctionCode.PlatformIsNotAndroid;
                return;
            }
            
            Frequency = sampleRate;
            
            Instance = Wrapper.OboeAudioRecorder_Ctor();
            // 3000-byte buffer the native create call writes its message into; it is read as a
            // null-terminated string and freed right after.
            var messagePointer = Marshal.AllocCoTaskMem(3000);
            var result = Wrapper.OboeAudioRecorder_Create(Instance, sampleRate, messagePointer);
            Message = Marshal.PtrToStringAuto(messagePointer);
            Marshal.FreeCoTaskMem(messagePointer);
            
            if (result != 0)
            {
                Message += $" {result}";
                MalfunctionCode = MalfunctionCode.ErrorOnCreating;
                return;
            }

            Functional = true;
        }
        
        /// <summary>
        /// Returns a count of floats, not bytes. The whole array is copied back from the native
        /// buffer whatever the count. The default timeout is about 8.3 ms.
        /// </summary>
        public int Read(float[] buffer, int timeoutNanoSecond = 8333333)
        {
            if (!Functional) return 0;
            if (buffer.Length != previousBufferSize)
            {
                if (nativeBuffer != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(nativeBuffer);    
                }
                previousBufferSize = buffer.Length;
                nativeBuffer = Marshal.AllocCoTaskMem(previousBufferSize * 4);    
            }

            // The limit and the result are in bytes, four per float: a 480-float array passes
            // 1920, and a return of 960 means 240 floats.
            var readCount = Wrapper.OboeAudioRecorder_Read(Instance, nativeBuffer, previousBufferSize * 4, timeoutNanoSecond);
            Marshal.Copy(nativeBuffer, buffer, 0, previousBufferSize);

            return readCount / 4;
        }
        
        public void Dispose()
        {
            if (!Functional) return;
            Wrapper.OboeAudioRecorder_Dtor(Instance);
            MalfunctionCode = MalfunctionCode.Disposed;
            Functional = false;
        }
    }
}
