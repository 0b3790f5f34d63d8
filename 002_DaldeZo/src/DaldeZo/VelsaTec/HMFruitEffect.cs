/*
 * Activates the object mapped to a note type and jumps to its position. Over the given duration it
 * then scales to 0.5 and moves to TargetPos, and destroys itself when the move completes. An
 * unmapped type leaves everything unchanged.
 */
using DG.Tweening;
using DaldeZo.VelsaTec.MusicKit;
using UnityEngine;

namespace DaldeZo.VelsaTec
{
    public class HMFruitEffect : MonoBehaviour
    {
        public HMNoteEnumDictionary Notes;
        public Transform TargetPos;

        public void ShowFruit(HMNoteType type, float duration)
        {
            if (Notes != null && Notes.ContainsKey(type))
            {
                Notes[type].SetActive(true);
                transform.position = Notes[type].transform.position;
                transform.DOScale(0.5f, duration);
                transform.DOMove(TargetPos.position, duration).onComplete = () =>
                {
                    Destroy(gameObject);
                };
            }
        }
    }
}
