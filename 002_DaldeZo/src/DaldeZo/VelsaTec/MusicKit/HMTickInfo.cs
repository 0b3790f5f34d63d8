/*
 * Plain data record for one tick within a beat, holding its indices, timing, division value and
 * the note it belongs to.
 */
namespace DaldeZo.VelsaTec.MusicKit
{
  public class HMTickInfo
  {
    public int BeatIndex;
    public int TickIndex;
    //这个tick在当前拍内的第几个
    public int TickIndexInBeat;
    public float TickPosition;
    public float TickDuration;
    public int Division;
    public HMNoteInfo noteInfo;
  }
}
