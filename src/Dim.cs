/*
 * Places a dim object from a prefab just behind a given panel. It becomes the panel's sibling at
 * the panel's index, which pushes the panel one slot later so the panel draws above it. Touching
 * the dim runs the given action, and Hide destroys it.
 */
using UnityEngine;

public class Dim : MonoBehaviour {
	System.Action touchedDimAction = () => {
	};

	public static Dim Show(Transform targetPanel, System.Action touchedDimAction) {
		GameObject dimGameObject = Instantiate(Resources.Load<GameObject>("Prefabs/UI/Dim"));
		Dim d = dimGameObject.GetComponent<Dim>();
		d.touchedDimAction = touchedDimAction;
		d.transform.SetParent(null);

		for (int i = 0; i < targetPanel.parent.childCount; i++) {
			if (targetPanel == targetPanel.parent.GetChild(i)) {
				d.transform.SetParent(targetPanel.parent, false);
				d.transform.SetSiblingIndex(i);
				break;
			}
		}
		d.gameObject.SetActive(true);
		return d;
	}

	public void Hide() {
		Destroy(gameObject);
	}

	public void TouchedDimButton() {
		touchedDimAction();
	}
}
