/*
 * Fits a UI panel's insets and canvas match to the device's orientation on a 2436 by 1125 iOS
 * screen. It listens for orientation changes while enabled and applies the current orientation at
 * once on enable.
 */
using UnityEngine;
using UnityEngine.UI;
public class iPhoneXFix : MonoBehaviour {

	CanvasScaler cc;
    void Start() {
		cc = GetComponent<CanvasScaler>();
    }
    /// <summary>
    /// OnEnable runs before Start, so the CanvasScaler is fetched here if it is not cached yet.
    /// </summary>
    private void OnEnable() {
        if(!cc) cc = GetComponent<CanvasScaler>();
        NewOrientation(DeviceChange.orientation);
        DeviceChange.instance.OnOrientationChange += NewOrientation;
    }
    private void OnDisable() {
        DeviceChange.instance.OnOrientationChange -= NewOrientation;
    }
    void NewOrientation(DeviceOrientation orient) {
		if(!gameObject) return;
		// Flat or unknown orientations fall back to the screen's orientation, cast by numeric
		// value, which lines up the portrait and landscape names.
		if((orient == DeviceOrientation.FaceUp)|| (orient == DeviceOrientation.FaceDown)||(orient == DeviceOrientation.Unknown))
			orient = (DeviceOrientation)Screen.orientation;
		RectTransform rt = gameObject.GetComponent<RectTransform>();
		if(!rt) return;
		// Both landscape sides inset 75 pixels left and right and match mostly to height.
		// Upside-down portrait only sets the match to width. Other screen sizes leave everything
		// unchanged, and any remaining orientation zeroes the offsets.
		if(orient == DeviceOrientation.LandscapeLeft) {
			if((Application.platform == RuntimePlatform.IPhonePlayer)&&(Screen.width==2436)&&(Screen.height==1125)) {
				rt.offsetMin = new Vector2(75,20);
				rt.offsetMax = new Vector2(-75,0);
				cc.matchWidthOrHeight = 0.726f;
			}
		} else if(orient == DeviceOrientation.LandscapeRight) {
			if((Application.platform == RuntimePlatform.IPhonePlayer)&&(Screen.width==2436)&&(Screen.height==1125)) {
				rt.offsetMin = new Vector2(75,20);
				rt.offsetMax = new Vector2(-75,0);
				cc.matchWidthOrHeight = 0.726f;
			}
		} else if(orient == DeviceOrientation.PortraitUpsideDown) {
			if((Application.platform == RuntimePlatform.IPhonePlayer)&&(Screen.width==1125)&&(Screen.height==2436)) {
				cc.matchWidthOrHeight = 0;
			}
		} else if(orient == DeviceOrientation.Portrait) {
			if((Application.platform == RuntimePlatform.IPhonePlayer)&&(Screen.width==1125)&&(Screen.height==2436)) {
				rt.offsetMin = new Vector2(10,20);
				rt.offsetMax = new Vector2(-10,-45);
				cc.matchWidthOrHeight = 0;
			}
		} else {
			rt.offsetMin = Vector2.zero;
			rt.offsetMax = Vector2.zero;
		}
    }
}
