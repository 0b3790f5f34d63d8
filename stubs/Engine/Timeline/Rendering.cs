// Stand-in of UnityEngine.Rendering: the timeline helpers (FootageMask, FootageCrossFade, VideoScriptPlayableExtension)
// and RhythmTrainerBothHandsMeasureNote import the namespace without using a type from it yet.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}
