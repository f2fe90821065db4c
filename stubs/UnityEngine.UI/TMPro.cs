// Stand-in for the TextMeshPro package (TMPro, no Unity here): texts and the input field as plain data, no renderer.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	[System.Serializable]
	public struct VertexGradient
	{
		public Color topLeft, topRight, bottomLeft, bottomRight;

		public VertexGradient(Color topLeft, Color topRight, Color bottomLeft, Color bottomRight)
		{
			this.topLeft = topLeft;
			this.topRight = topRight;
			this.bottomLeft = bottomLeft;
			this.bottomRight = bottomRight;
		}
	}

	public class TMP_Text : MaskableGraphic
	{
		[field: SerializeField] public string text { get; set; } = string.Empty;
		[field: SerializeField] public bool enableVertexGradient { get; set; }
		[field: SerializeField] public VertexGradient colorGradient { get; set; }
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TextMeshPro : TMP_Text { }

	public class TMP_InputField : Selectable
	{
		[SerializeField] string _text = string.Empty;
		[field: SerializeField] public int characterLimit { get; set; }

		/// <summary>
		/// Setting text only stores it, cut to characterLimit. Unlike TextMeshPro's input field, no
		/// onValueChanged event is raised.
		/// </summary>
		public string text
		{
			get => _text;
			set => _text = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
		}
	}
}
