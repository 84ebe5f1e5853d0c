using UnityEngine;
using UnityEngine.UI;
#if UNITY_5_5_OR_NEWER
using UnityEngine.Profiling;
#endif
using Datas;
using Spine.Unity;

public class WorldCanvas : SceneSingleton<WorldCanvas> {
    public Vector3 worldToScreen;
    public Vector2 worldToCanvas;

    public Transform backUI;
    public Transform middleUI;
    public Transform frontUI;

    void Start() {
        backUI = transform.Find("BackUI");
        middleUI = transform.Find("MiddleUI");
        frontUI = transform.Find("FrontUI");

        var canvas = transform.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;

        var canvasScaler = GetComponentInParent<CanvasScaler>();

        worldToScreen = Camera.main.WorldToScreenPoint(Vector3.one) - Camera.main.WorldToScreenPoint(Vector3.zero);
        worldToCanvas = new Vector2(worldToScreen.x * canvasScaler.referenceResolution.x / Screen.width, worldToScreen.y * canvasScaler.referenceResolution.y / Screen.height);
    }

    public void ClearPooled() {
        if (middleUI.childCount > 30) {
            CreatureUI[] creatureUIs = middleUI.GetComponentsInChildren<CreatureUI>(true);
            foreach (var ui in creatureUIs) {
                ui.SetDeactive(true);
            }
        }
    }
}
