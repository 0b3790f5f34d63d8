/*
 * Managed mirrors of native enum values passed across P/Invoke as integers, plus the status codes
 * the wrapper classes report.
 */
namespace Oboe.Clip
{
    public enum MalfunctionCode
    {
        /// <summary>
        /// Zero, so an object whose setup succeeded reports Functional without ever setting the
        /// property.
        /// </summary>
        Functional,
        PlatformIsNotAndroid,
        ErrorOnCreating,
        Disposed,
        FrequencyNotMatch
    }

    public enum PerformanceMode {
        /// <summary>
        /// These numbers cross to native code unchanged.
        /// </summary>
        None=10,
        PowerSaving=11,
        LowLatency=12
    };

    public enum SharingMode {
        Exclusive,
        Shared
    };

    public enum AudioApi {
        Unspecified,
        OpenSLES,
        AAudio
    };
}
