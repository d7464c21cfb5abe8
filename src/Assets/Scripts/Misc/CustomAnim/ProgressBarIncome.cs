/*
 * Flies a UI element from a screen point along a curved path into a progress bar's fill, growing
 * it to double size and back on the way, then hides its image and destroys it. Initialize drives
 * the whole flight. iTween's completion message calls progressBarIncomeCompleteCallback, which
 * handles the teardown.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Engine.Base.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ProgressBarIncome : MonoBehaviour
    {
        float _time = 1f;

        public void Initialize(Vector3 screenPosition, ProgressBar progressBar)
        {
            var canvas = progressBar.GetComponentInParent<Canvas>();
            // The element is parented to the canvas first so the screen point is converted with
            // the canvas camera. It is then reparented with worldPositionStays true, which keeps
            // that spot while localPosition becomes relative to the fill.
            transform.SetParent(canvas.transform, false);
            transform.position = canvas.worldCamera.ScreenToWorldPoint(screenPosition);
            transform.SetParent(progressBar.Fill.transform, true);
            var startScreenPosition = canvas.worldCamera.WorldToScreenPoint(transform.position).y;
            var baridscreenPosition = canvas.worldCamera.WorldToScreenPoint(progressBar.transform.position).y;
            // The arc height is 40% of the gap between the higher of the two points and the top of
            // the screen, divided by the canvas scale to get local units. For example, with screen
            // height 1000, higher y 600 and scale 2: (400 * 0.4) / 2 = 80.
            var pos = (Screen.height - Mathf.Max(startScreenPosition , baridscreenPosition)) * 0.4f / canvas.scaleFactor;
            transform.localScale = Vector3.zero;
            // The control point lies halfway toward the fill's local origin and is raised by pos.
            // The path ends at Vector3.zero, the fill's origin.
            var middlePosition = new Vector3(transform.localPosition.x / 2, transform.localPosition.y + pos, 0);
            iTween.MoveTo(gameObject, iTween.Hash("path", new Vector3[] { transform.localPosition, middlePosition, Vector3.zero }, "movetopath", false, "islocal", true, "time", _time, "oncomplete", "progressBarIncomeCompleteCallback", "easetype", iTween.EaseType.linear, "ignoretimescale", true));
            iTween.ScaleTo(gameObject, iTween.Hash("scale", 2 * Vector3.one, "time", 0.5f*_time, "ignoretimescale", true));
            // Shrinking back to unit size starts only when the first half-time grow ends, so the
            // two scale tweens never overlap.
            Utils.DelayedCall(this, 0.5f*_time, () =>
                {
                    iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one, "time", 0.5f*_time, "ignoretimescale", true));
                }, true);
        }

        /// <summary>
        /// The name must match the "oncomplete" string, because iTween calls it by message.
        /// </summary>
        void progressBarIncomeCompleteCallback()
        {
            GetComponentInChildren<Image>().enabled = false;
            Utils.DelayedCall(this, 1f, () => 
                {
                    Destroy(gameObject);
                }, true);
        }
    }
}
