/*
 * Wraps one toggle and its label, so the preference view can set and read each choice's text and
 * on state by list index.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using   LightKit.UI;

namespace DaldeZo.VelsaTec.UI
{
	public class HMView_UserPreferenceToggle : MonoBehaviour
	{
		public Toggle Toggle;
		public TextMeshProUGUI TextContent;
		
		#region Data

		public void SetText(string contentText)
		{
			TextContent.text = contentText;
		}

		public void SetIsOn(bool isOn)
		{
			Toggle.isOn = isOn;
		}
		public bool IsOn { get { return Toggle.isOn; } }

		public string GetText() => TextContent.text;

		#endregion
	}
}
