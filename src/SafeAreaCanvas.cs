/*
 * Adapts a canvas to the paddings that SafeAreaController publishes. The CanvasScaler reference
 * resolution grows by them, and on IsPhoneWithEars devices every existing child is moved under a
 * stretched SafeArea object that is inset by them. The layout is applied in Awake and once more on
 * the first SafeAreaInitDoneEvent.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas))]
public class SafeAreaCanvas : MonoBehaviour
{
	private Canvas canvas;
	private Transform canvasTransform;
    private CanvasScaler canvasScaler;

    /// <summary>
    /// Holds the authored value, so each resize starts from it rather than from an already enlarged
    /// one.
    /// </summary>
    private Vector2 referenceResolution;

	private GameObject safeAreaGameObject;
	private RectTransform safeAreaRect;

	private void OnDestroy()
    {
		SafeAreaController.Instance.SafeAreaInitDoneEvent.RemoveListener(RefreshCanvas);
    }

    private void Awake()
	{
		canvas = GetComponent<Canvas>();
		if (canvas)
        {
			canvasTransform = canvas.transform;
            canvasScaler = canvas.GetComponent<CanvasScaler>();
            if (canvasScaler)
            {
                referenceResolution = canvasScaler.referenceResolution;
            }
            RefreshCanvas();
            
			SafeAreaController.Instance.SafeAreaInitDoneEvent.AddListener(RefreshCanvas);
		}
		else 
		{
			Destroy(this);
		}
    }

    private void RefreshCanvas() {
		// Only the first init event re-applies the layout; the call from Awake has nothing to
		// remove yet.
		SafeAreaController.Instance.SafeAreaInitDoneEvent.RemoveListener(RefreshCanvas);

		Vector2 horizontalPadding = SafeAreaController.Instance.iPhoneXHorizontalPadding;
		Vector2 verticalPadding = SafeAreaController.Instance.iPhoneXVerticalPadding;

		if (SafeAreaController.Instance.IsPhoneWithEars) {
			ResizeCanvas(horizontalPadding, verticalPadding, true);
			return;
		}

        if (SafeAreaController.Instance.IsWideDevice) {
            ResizeCanvas(horizontalPadding, verticalPadding, false);
            return;
        }
    }

	private void ResizeCanvas(Vector2 horizontalPadding, Vector2 verticalPadding, bool addSafeArea) {
        if (canvasScaler)
        {
            // Each axis grows by twice the sum of its two paddings times DownScaleMultiplier, so a
            // 1080x1920 reference with vertical (110, 55), horizontal (0, 0) and multiplier 1
            // becomes 1080x2250.
            canvasScaler.referenceResolution = new Vector2(referenceResolution.x + (horizontalPadding.x + horizontalPadding.y) * 2 * SafeAreaController.Instance.DownScaleMultiplier,
            referenceResolution.y + (verticalPadding.x + verticalPadding.y) * 2 * SafeAreaController.Instance.DownScaleMultiplier);
        }

		if (addSafeArea) {
			if (safeAreaGameObject == null) {
                // Children are captured before SafeArea exists, so it is not moved into itself;
                // later calls only update the offsets.
                var childTransforms = new Transform[canvasTransform.childCount];
                for (int i = 0; i < childTransforms.Length; i++)
				{
					childTransforms[i] = canvasTransform.GetChild(i);
                }
                
                safeAreaGameObject = new GameObject("SafeArea");
                safeAreaGameObject.transform.SetParent(canvasTransform);
                safeAreaGameObject.transform.localScale = Vector3.one;
                safeAreaGameObject.transform.localPosition = Vector2.zero;
                safeAreaRect = safeAreaGameObject.AddComponent<RectTransform>();
                safeAreaRect.anchorMax = Vector2.one;
                safeAreaRect.anchorMin = Vector2.zero;
                safeAreaRect.offsetMin = Vector2.zero;
                safeAreaRect.offsetMax = Vector2.zero;
                
                for (int i = 0; i < childTransforms.Length; i++)
                {
					childTransforms[i].SetParent(safeAreaGameObject.transform, false);
                }
			}
			// Vertical x insets the top and y the bottom, while horizontal x insets the left and y
			// the right.
			safeAreaRect.offsetMax = new Vector2(-horizontalPadding.y, -verticalPadding.x);
			safeAreaRect.offsetMin = new Vector2(horizontalPadding.x, verticalPadding.y);
		}
	}
}
