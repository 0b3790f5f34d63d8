using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using LightKit.UI;

/// <summary>
/// Opens the URL held in the ID of a TextMeshPro link when the user clicks on it, hit-testing
/// against the UI camera.
/// </summary>
public class TestClickRichText : MonoBehaviour, IPointerClickHandler
{
	public TextMeshProUGUI text;
	public void OnPointerClick(PointerEventData eventData) 
	{
		Vector3 clickPoint = new Vector3(eventData.position.x, eventData.position.y, 0);
		Debug.Log(UIManager.GetUICamera().gameObject.name);
		int intersectIndex = TMP_TextUtilities.FindIntersectingLink(text, clickPoint, UIManager.GetUICamera());
		// FindIntersectingLink returns -1 when the click hits no link.
		if(intersectIndex > -1)
		{
			var linkInfo = text.textInfo.linkInfo[intersectIndex];
			Application.OpenURL(linkInfo.GetLinkID());
			Debug.Log(linkInfo.GetLinkID());
		}
    }
}
