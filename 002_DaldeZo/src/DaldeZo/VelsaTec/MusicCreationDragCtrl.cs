/*
 * Lets the player drag note icons from a palette onto a row of drop slots. Start builds a palette
 * with values 1 and 2 and four slots. Pressing a draggable icon shows one shared floating copy
 * carrying its value, and dragging moves the copy under the pointer. On release, the first slot
 * whose screen rectangle overlaps the copy takes the value and triggers a "Drag_{slot}_{value}"
 * game event; otherwise the copy flies back. HMNoteReachEvent highlights the slot for each reached
 * beat.
 */
using DG.Tweening;
using DaldeZo.VelsaTec.MusicKit;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;


namespace DaldeZo.VelsaTec
{
    public class MusicCreationDragCtrl : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, HMEventListener<HMNoteReachEvent>
    {
        public Sprite[] NoteSpris;
        public RectTransform DragIconGo;
        /// <summary>
        /// Component on the shared floating copy. Its value 0 means nothing is held.
        /// </summary>
        private MusicCreationDragIconItem dragingIcon;
        /// <summary>
        /// World position of the pressed icon, where the copy returns on a missed drop.
        /// </summary>
        private Vector3 drageBeforePos = Vector3.zero;
        public RectTransform DragIconParent;
        public RectTransform DragEndIconParent;
        public GameObject IconPrefab;
        public Camera MainCamera;
        private MusicCreationDragIconItem[] dragEndIcon;
        private MusicCreationDragIconItem[] dragIcon;
        /// <summary>
        /// Set by a press on a draggable icon and cleared on every pointer up.
        /// </summary>
        private bool isDraging = false;
        private void Start()
        {
            Init();
        }

        private void Init()
        {

            dragingIcon = DragIconGo.GetComponent<MusicCreationDragIconItem>();
            // Value 0 sets no sprite and makes OnBeginDrag ignore drags until a press loads a
            // value.
            dragingIcon.SetInfo(0, NoteSpris);
            DragIconGo.gameObject.SetActive(false);
            // Four slots match the fixed four-beat loop in OnHMEvent.
            SetInfo(new int[2] { 1, 2 }, 4);
        }

        /// <summary>
        /// x : 1 代表 1/4 音符
        /// x : 2 代表 倚音格调记号
        /// </summary>
        /// <param name="dragIconInfos"></param>
        /// <param name="dragEndIconLength"></param>
        /// <param name="noteInfos"></param>
        public void SetInfo(int[] dragIconInfos, int dragEndIconLength, List<HMNoteInfo> noteInfos = null)
        {
            // Each call instantiates new icons without removing earlier ones, so a second call
            // adds more children under both parents.
            dragIcon = new MusicCreationDragIconItem[dragIconInfos.Length];
            for (int i = 0; i < dragIconInfos.Length; i++)
            {
                dragIcon[i] = Instantiate(IconPrefab, DragIconParent).GetComponent<MusicCreationDragIconItem>();
                dragIcon[i].gameObject.SetActive(true);
                dragIcon[i].name = "Icon_" + i;
                dragIcon[i].SetInfo(dragIconInfos[i], NoteSpris);
                dragIcon[i].IsAllowDrag = true;
            }
            dragEndIcon = new MusicCreationDragIconItem[dragEndIconLength];
            for (int i = 0; i < dragEndIconLength; i++)
            {
                dragEndIcon[i] = Instantiate(IconPrefab, DragEndIconParent).GetComponent<MusicCreationDragIconItem>();
                dragEndIcon[i].gameObject.SetActive(true);
                dragEndIcon[i].name = "Icon_" + i;
                // Slots start with value 0 and no sprite assigned, and cannot be picked up as drag
                // sources.
                dragEndIcon[i].IsAllowDrag = false;
            }
        }

        /// <summary>
        /// 获取当前所有 Icon 的 key
        /// </summary>
        /// <returns></returns>
        public string[] GetIconKey()
        {
            List<string> keys = new List<string>();
            return keys.ToArray();
        }

        /// <summary>
        /// 检测是否创作完成
        /// </summary>
        /// <returns></returns>
        public bool CheckMusicCreationIsComplete()
        {
            return true;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // A drag only counts when a press has loaded a non-zero value into the copy.
            if (dragingIcon.GetInfo() == 0)
            {
                return;
            }
            isDraging = true;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (isDraging)
            {
                Vector2 res;
                Vector2 pos = eventData.position;
                // Converts the screen point into the local space of the copy's parent, so
                // localPosition follows the pointer.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(dragingIcon.transform.parent.GetComponent<RectTransform>(), pos, MainCamera, out res);
                DragIconGo.transform.localPosition = res;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // pointerEnter is null when the press lands on nothing raycastable.
            if (eventData.pointerEnter == null)
            {
                return;
            }
            MusicCreationDragIconItem icon = eventData.pointerEnter.GetComponent<MusicCreationDragIconItem>();
            if (icon == null)
            {
                return;
            }
            if (!icon.IsAllowDrag)
            {
                icon = null;
                return;
            }
            else
            {

                drageBeforePos = icon.transform.position;
                DragIconGo.gameObject.SetActive(true);
                DragIconGo.transform.position = drageBeforePos;
                isDraging = true;
                dragingIcon.SetInfo(icon.GetInfo(), NoteSpris);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (isDraging)
            {
                bool isHave = false;
                for (int i = 0; i < dragEndIcon.Length; i++)
                {
                    // Rectangles are compared in screen space. Slots are checked in index order,
                    // so if the copy overlaps slots 1 and 2, slot 1 wins.
                    Rect uiRect = dragingIcon.RectTransform.RectTransToScreenPos(MainCamera);
                    Rect endUIRect = dragEndIcon[i].RectTransform.RectTransToScreenPos(MainCamera);
                    if (uiRect.Overlaps(endUIRect))
                    {
                        isHave = true;
                        dragEndIcon[i].SetInfo(dragingIcon.GetInfo(), NoteSpris);
                        // For example, dropping value 2 on slot 3 triggers "Drag_3_2".
                        HMGameEvent.Trigger($"Drag_{i}_{dragingIcon.GetInfo()}");
                        break;
                    }
                }
                if (!isHave)
                {
                    // On a miss, the copy tweens back over 0.15 s and hides when the tween
                    // completes.
                    DragIconGo.transform.DOMove(drageBeforePos, 0.15f).onComplete = () =>
                    {
                        DragIconGo.gameObject.SetActive(false);
                    };
                }
                else
                {
                    DragIconGo.gameObject.SetActive(false);
                }
            }
            // Runs even when no drag was active, so the copy's value always returns to 0 after a
            // release.
            isDraging = false;
            dragingIcon.SetInfo(0, NoteSpris);
        }
        public void OnHMEvent(HMNoteReachEvent eventType)
        {
            // Clears all four slot frames; there must be at least four slots.
            for (int i = 0; i < 4; i++)
            {
                dragEndIcon[i].FrameImage.gameObject.SetActive(false);
            }
            // The beat index wraps over the four slots; for example, beat 6 lights slot 2.
            var targetIndex = (int)eventType.NoteInfo.BeatIndex % 4;
            dragEndIcon[targetIndex].FrameImage.gameObject.SetActive(true);
        }
        private void OnEnable()
        {
            this.HMEventStartListening<HMNoteReachEvent>();
        }

        private void OnDisable()
        {
            this.HMEventStopListening<HMNoteReachEvent>();
        }
    }
}
