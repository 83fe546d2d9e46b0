/*
 * Stretches a RectTransform to fill its parent and then outward by a chosen fraction of each
 * safe-area padding, on IsPhoneWithEars devices only; elsewhere the component removes itself. It
 * applies in Awake and again on the first SafeAreaInitDoneEvent.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class SafeAreaStretch : MonoBehaviour
{
	[SerializeField]
	private Vector2 horizontalStretchPercentage = Vector2.one;
	[SerializeField]
	private Vector2 verticalStretchPercentage = Vector2.one;

	private void Awake()
	{
		// Fractions are clamped to 0..1, so each edge moves at most the full padding.
		horizontalStretchPercentage.x = Mathf.Clamp01(horizontalStretchPercentage.x);
		horizontalStretchPercentage.y = Mathf.Clamp01(horizontalStretchPercentage.y);

		verticalStretchPercentage.x = Mathf.Clamp01(verticalStretchPercentage.x);
		verticalStretchPercentage.y = Mathf.Clamp01(verticalStretchPercentage.y);

		if (SafeAreaController.Instance.IsPhoneWithEars) {
			StretchArea();
			SafeAreaController.Instance.SafeAreaInitDoneEvent.AddListener(StretchArea);
		}
		else
		{
			Destroy(this);
		}
	}

	private void StretchArea() {
		SafeAreaController.Instance.SafeAreaInitDoneEvent.RemoveListener(StretchArea);
		if (SafeAreaController.Instance.IsPhoneWithEars) {
			Vector2 horizontalPadding = SafeAreaController.Instance.iPhoneXHorizontalPadding;
			Vector2 verticalPadding = SafeAreaController.Instance.iPhoneXVerticalPadding;
			RectTransform rectTransform = GetComponent<RectTransform>();
			rectTransform.anchorMax = Vector2.one;
			rectTransform.anchorMin = Vector2.zero;
			// Positive offsetMax and negative offsetMin push the edges past the parent, so
			// vertical padding (110, 55) with vertical fractions (1, 0.5) extends the top by 110
			// and the bottom by 27.5.
			rectTransform.offsetMax = new Vector2(Mathf.Lerp(0, horizontalPadding.y, horizontalStretchPercentage.y), Mathf.Lerp(0, verticalPadding.x, verticalStretchPercentage.x));
			rectTransform.offsetMin = new Vector2(Mathf.Lerp(0, -horizontalPadding.x, horizontalStretchPercentage.x), Mathf.Lerp(0, -verticalPadding.y, verticalStretchPercentage.y));
		}
	}
}
