/*
 * Builds the species palette and the row of empty slots, then lets the player drag a palette icon
 * onto a slot to copy its key there. Pointer down picks up a draggable icon and records its
 * position, drag moves it under the pointer, and pointer up copies its key into an overlapped slot
 * and tweens it back. GameMusicCreation reads the slots through GetIconKey and
 * CheckMusicCreationIsComplete. SetInfo has to run first, since the other members use the arrays
 * it creates.
 */
using System.Collections.Generic;
using DG.Tweening;
using DaldeZo.VelsaTec.MusicKit;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace DaldeZo.VelsaTec
{
    public class MusicCreationUIMgr : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler,
        IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// World position of the held icon at pointer down; it slides back there on release.
        /// </summary>
        private Vector3 drageBeforePos = Vector3.zero;

        public RectTransform DragIconGo;

        /// <summary>
        /// Palette icon currently held, or null when nothing draggable was pressed.
        /// </summary>
        private MusicCreationUIIcon drageIcon;

        public RectTransform DragIconParent;
        
        public RectTransform DragEndIconParent;

        public GameObject IconPrefab;

        public Camera MainCamera;
        
        /// <summary>
        /// Slot icons in playback order; a slot's index is the slot number used by
        /// GameMusicCreation.
        /// </summary>
        private MusicCreationUIIcon[] dragEndIcon;
        
        /// <summary>
        /// Palette icons, one per species.
        /// </summary>
        private MusicCreationUIIcon[] dragIcon;

        /// <summary>
        /// Makes one palette icon per species and dragEndIconLength empty slots. Rest flags come
        /// from noteInfos only when both counts match; otherwise, or when noteInfos is null or
        /// empty, no slot is a rest.
        /// </summary>
        public void SetInfo(string[] dragIconInfos, int dragEndIconLength, List<HMNoteInfo> noteInfos = null)
        {
            dragIcon = new MusicCreationUIIcon[dragIconInfos.Length];
            for (int i = 0; i < dragIconInfos.Length; i++)
            {
                MusicCreationUIIcon musicCreationUIIcon = 
                    GameObject.Instantiate(IconPrefab, DragIconParent).GetComponent<MusicCreationUIIcon>();
                musicCreationUIIcon.name = "Icon_" + i;
                musicCreationUIIcon.SetInfo(dragIconInfos[i]);
                musicCreationUIIcon.IsAllowDrag = true;
                dragIcon[i] = musicCreationUIIcon;
            }
            
            dragEndIcon = new MusicCreationUIIcon[dragEndIconLength];
            for (int i = 0; i < dragEndIconLength; i++)
            {
                MusicCreationUIIcon musicCreationUIIcon = 
                    GameObject.Instantiate(IconPrefab, DragEndIconParent).GetComponent<MusicCreationUIIcon>();
                // Slot names repeat the palette names, but the two groups sit under different
                // parents.
                musicCreationUIIcon.name = "Icon_" + i;
                musicCreationUIIcon.IsAllowDrag = false;
                
                dragEndIcon[i] = musicCreationUIIcon;
            }

            if (noteInfos != null && noteInfos.Count>0)
            {
                if (noteInfos.Count == dragEndIconLength)
                {
                    for (int i = 0; i < dragEndIcon.Length; i++)
                    {
                        dragEndIcon[i].SetIsRest(noteInfos[i].Note.IsRest);
                    }
                }
            }
        }


        /// <summary>
        /// Keys come out in slot order, one per slot. Rest slots give the rest mark.
        /// </summary>
        public string[] GetIconKey()
        {
            List<string> list = new List<string>();
            foreach (MusicCreationUIIcon musicCreationUIIcon in dragEndIcon)
            {
                list.Add(musicCreationUIIcon.GetInfo());
            }

            return list.ToArray(); 
        }

        /// <summary>
        /// Complete when every non-rest slot holds a key that is not empty or only whitespace. Rest
        /// slots always pass, so a row of only rest slots is complete.
        /// </summary>
        public bool CheckMusicCreationIsComplete()
        {
            foreach (MusicCreationUIIcon musicCreationUIIcon in dragEndIcon)
            {
                if (!musicCreationUIIcon.IsRest)
                {
                    string info = musicCreationUIIcon.GetInfo();
                    if (string.IsNullOrEmpty(info) || string.IsNullOrWhiteSpace(info))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        

        /// <summary>
        /// A drag only starts if pointer down picked up a draggable icon.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (drageIcon == null)
            {
                return;
            }

            isDraging = true;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (isDraging)
            {
                Vector2 localPos;
                Vector2 screenPos = eventData.position;
                // Converts the pointer into the local space of the icon's parent with MainCamera,
                // so the icon follows the pointer in that parent.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    drageIcon.transform.parent.GetComponent<RectTransform>(),
                    screenPos,
                    MainCamera,
                    out localPos
                );
                drageIcon.transform.localPosition = localPos;
            }
        }

        /// <summary>
        /// True between a begin-drag and end-drag that had an icon held.
        /// </summary>
        private bool isDraging = false;

        public void OnEndDrag(PointerEventData eventData)
        {
            isDraging = false;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.pointerEnter == null)
                return;
            // The component has to be on the object under the pointer itself; anything else gives
            // null, and nothing is picked up.
            drageIcon = eventData.pointerEnter.GetComponent<MusicCreationUIIcon>();

            if (drageIcon == null || !drageIcon.IsAllowDrag)
            {
                drageIcon = null;
                return;
            }

            drageBeforePos = drageIcon.transform.position;
        }

        /// <summary>
        /// Runs on every release of a held icon, dragged or not. The first overlapping slot decides
        /// the result: a rest slot takes nothing, and any other slot gets the key, replacing what
        /// it held.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (drageIcon != null)
            {

                for (int i = 0; i < dragEndIcon.Length; i++)
                {
                    // Both rects are converted with the same camera so that the overlap test
                    // compares like with like.
                    Rect rect1 = Extension.RectTransToScreenPos(drageIcon.RectTransform, MainCamera);
                    Rect rect2 = Extension.RectTransToScreenPos(dragEndIcon[i].RectTransform, MainCamera);

                    //拖拽物体和丢出去的物体是否相交
                    if (rect1.Overlaps(rect2))
                    {
                        if (dragEndIcon[i].IsRest)
                        {
                            break;
                        }
                            
                        dragEndIcon[i].SetInfo(drageIcon.GetInfo());
                        break;
                    }
                }

                // The palette icon always returns over 0.3 seconds; only its key stays in the
                // slot.
                drageIcon.transform.DOMove(drageBeforePos, 0.3f);
            }

            // Cleared in every case, so the next press starts fresh.
            drageIcon = null;
        }
    }
}
