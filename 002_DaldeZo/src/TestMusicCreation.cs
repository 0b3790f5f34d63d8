/*
 * Test component for three ways to play audio clips one after another. PlayClips creates one
 * AudioSource per clip and delays each by the summed lengths of the earlier clips.
 * CoroutinePlayClips joins all clips into one AudioClip through Combine and plays that.
 * PlayCompleteClip starts every source in AudioSourceCompleteClips at once with only the first
 * audible, and Update then switches the audible source at the times in fs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestMusicCreation : MonoBehaviour
{
    //测试用例，
    public AudioClip[] AudioClips;
    public AudioClip ACompleteClip;
    public AudioSource AudioSourceClips;
    public AudioSource[] AudioSourceCompleteClips;

    private int index;
    private float timer;
    /// <summary>
    /// Seconds since PlayCompleteClip at which the next source becomes audible: 2 selects source 1,
    /// 7 selects source 2 and 10 selects source 3, and at 14 the switching stops.
    /// </summary>
    private float[] fs = new float[] { 2f, 7f, 10, 14 };
    private bool b = true;
    private bool isPlay;
    
    public void PlayClips()
    {
        Dictionary<AudioSource, float> dic = new Dictionary<AudioSource, float>();
        int count = AudioClips.Length;
        float time = 0;
        for (int i = 0; i < count; i++)
        {
            GameObject go = new GameObject(string.Format("Audio{0}", i + 1));
            AudioSource audioSource = go.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            AudioClip audopClip = AudioClips[i];
            audioSource.clip = audopClip;
            // The value is the start offset. Clips of 3 s and 5 s start at 0 and 3, and a third
            // clip would start at 8.
            dic.Add(audioSource, time);//添加到字典里
            time += audopClip.length;
        }

        foreach (var item in dic)
        {
            item.Key.PlayDelayed(item.Value);
        }
    }
    
    IEnumerator CoroutinePlayClips()
    {
        AudioSourceClips.clip = Combine(AudioClips);
        AudioSourceClips.Play();
        yield return new WaitForSeconds(AudioSourceClips.clip.length);
    }

    void Update()
    {
        if (isPlay)
        {
            timer += Time.deltaTime;
            if (timer >= fs[index])
            {
                b = !b;
                index++;
                // Past the last threshold the switching stops, and the last selected source stays
                // audible.
                if (index >= fs.Length)
                {
                    isPlay = false;
                    return;
                }
                for (int i = 0; i < AudioSourceCompleteClips.Length; i++)
                {
                    if (i == index)
                    {
                        AudioSourceCompleteClips[index].volume = 1;
                    }
                    else
                    {
                        AudioSourceCompleteClips[i].volume = 0;
                    }
                }
            }
        }
    }
    //第二种方式
    public void PlayCompleteClip()
    {
        isPlay = true;
        index = 0;
        timer = 0;
        for (int i = 0; i < AudioSourceCompleteClips.Length; i++)
        {
            if (i == index)
            {
                AudioSourceCompleteClips[index].volume = 1;
            }
            else
            {
                AudioSourceCompleteClips[i].volume = 0;
            }
            AudioSourceCompleteClips[i].Play();
        }
    }



    public static AudioClip Combine(params AudioClip[] clips)
    {
        if (clips == null || clips.Length == 0)
        {
            return null;
        }
        int length = 0;
        for (int i = 0; i < clips.Length; i++)
        {
            if (clips[i] == null)
            {
                continue;
            }
            // Counts interleaved sample values as samples × channels. Null clips are skipped in
            // both passes.
            length += clips[i].samples * clips[i].channels;
        }
        float[] data = new float[length];
        length = 0;
        for (int i = 0; i < clips.Length; i++)
        {
            if (clips[i] == null)
            {
                continue;
            }
            var buffer = new float[clips[i].samples * clips[i].channels];
            clips[i].GetData(buffer, 0);
            buffer.CopyTo(data, length);
            length += buffer.Length;
        }

        // An input whose clips are all null returns null, just as an empty array does.
        if (length == 0)
        {
            return null;
        }
        // The result is declared stereo at 44100 Hz, so frames = values / 2, and inputs are copied
        // without conversion. Two 1 s stereo clips give 176400 values, an 88200-frame clip of 2 s.
        AudioClip result = AudioClip.Create("Combine", length / 2, 2, 44100, false);
        result.SetData(data, 0);
        return result;
    }
}
