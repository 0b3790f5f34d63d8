/*
 * Stretches this UI element horizontally between StartPoint and EndPoint and places it at their
 * midpoint. Fit and FitCoro both convert each point's world position to screen space through
 * Camera.main and then into the parent's local space. They set the width to the x distance and the
 * x position to the midpoint. FitCoro first skips a frame and force-rebuilds the layout of the
 * "Notes" child of the grandparent, so the endpoints are measured after that layout pass.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RhythmTrainerNoteLineFit : MonoBehaviour
{
    public RectTransform StartPoint;
    public RectTransform EndPoint;
    /// <summary>
    /// Set only by FitCoro, to the RectTransform found under the name "Notes".
    /// </summary>
    private RectTransform layoutRectTrans;

    private void OnEnable()
    {
    }

    public void Fit()
    {
        var rect = this.GetComponent<RectTransform>();
        var parentRect = this.transform.parent.GetComponent<RectTransform>();
        Vector2 startsp = RectTransformUtility.WorldToScreenPoint(Camera.main, StartPoint.position);
        Vector2 endsp = RectTransformUtility.WorldToScreenPoint(Camera.main, EndPoint.position);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, startsp, Camera.main, out var localpos1);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, endsp, Camera.main, out var localpos2);


        var width = Mathf.Abs(localpos1.x - localpos2.x);

        rect.sizeDelta = new Vector2(width, rect.sizeDelta.y);
        // The midpoint assumes StartPoint lies left of EndPoint. For example, local x values of
        // −100 and 300 give width 400 and x 100.
        this.transform.localPosition = new Vector2((localpos1.x + width / 2), this.transform.localPosition.y);
    }

    IEnumerator FitCoro()
    {
        // Skips one frame before measuring.
        yield return null;
        layoutRectTrans = this.transform.parent.parent.Find("Notes").GetComponent<RectTransform>();

        LayoutRebuilder.ForceRebuildLayoutImmediate(layoutRectTrans);

        var rect = this.GetComponent<RectTransform>();
        var parentRect = this.transform.parent.GetComponent<RectTransform>();
        Vector2 startsp = RectTransformUtility.WorldToScreenPoint(Camera.main, StartPoint.position);
        Vector2 endsp = RectTransformUtility.WorldToScreenPoint(Camera.main, EndPoint.position);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, startsp, Camera.main, out var localpos1);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, endsp, Camera.main, out var localpos2);


        var width = Mathf.Abs(localpos1.x - localpos2.x);

        rect.sizeDelta = new Vector2(width, rect.sizeDelta.y);
        this.transform.localPosition = new Vector2((localpos1.x + width / 2), this.transform.localPosition.y);
        yield return new WaitForEndOfFrame();
    }
}
