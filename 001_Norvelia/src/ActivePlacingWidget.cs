/*
 * Holds a placing label and its rect, plus script-set score values and a local-player flag.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ActivePlacingWidget : MonoBehaviour {
	public RectTransform baseObj;
	public TMPro.TextMeshProUGUI placingTmp;
	[HideInInspector]public float scoreC;
	[HideInInspector]public float scoreActual;
	[HideInInspector]public bool isLocal;
}
