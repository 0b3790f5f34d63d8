/*
 * Loads a MusicXML score from text and builds one HMPart per part in order, linking neighbours and
 * giving each its index. The parts are parsed on a worker thread via Task.Run. They are parsed in
 * sequence because later parts reuse the previous part's measure attributes.
 */
using MusicXml;
using MusicXml.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
  public class HMScore
  {
    private Score score;

    private List<HMPart> parts = new List<HMPart>();
    public List<HMNoteInfo> NoteList
    {
      get
      {
        // Only the first part's notes are exposed; with no parts, a new empty list is returned on
        // each call.
        if (parts.Count < 1)
        {
          return new List<HMNoteInfo>();
        }

        return parts[0].NoteList;
      }
    }

    public List<HMPart> Parts => parts;

    public int GetPartMeasuresCount(int partIndex)
    {
      // -1 signals an index past the last part.
      if (partIndex >= score.Parts.Count)
      {
        Debug.LogWarning("partIndex 越界！");
        return -1;
      }
      return score.Parts[partIndex].Measures.Count;
    }

    public static async Task<HMScore> Read(string scoreText)
    {
      HMScore score = new HMScore();

      await score.ReadScore(scoreText);

      return score;
    }

    public async Task ReadScore(string scoreText)
    {
      score = await MusicXmlParser.GetScore(scoreText);

      await Task.Run(() =>
      {
        int partCount = score.Parts.Count;
        for (int i = 0; i < partCount; i++)
        {
          HMPart part = new HMPart();
          if (i != 0)
          {
            part.Prev = parts[i - 1];
            parts[i - 1].Next = part;
          }
          part.Score = this;
          part.PartIndex = i;
          part.ParsePart(score.Parts[i]);
          parts.Add(part);
        }
      });
    }

  }
}
