using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message box from the Prefabs/UI/MFMsgBox prefab. OK and Cancel close it and call back with isOk;
/// the cancel button shows only when it has a text.
/// </summary>
public class MFMsgBox : MonoBehaviour
{
	public Text titleText;
	public Text messageText;
	public Text okText;
	public Text cancelText;
	Action<bool> onClose;

	public static void Show(string message, string title = "", Action<bool> onClose = null, string okText = null, string cancelText = null)
	{
		MFMsgBox box = Instantiate(Resources.Load<GameObject>("Prefabs/UI/MFMsgBox")).GetComponent<MFMsgBox>();
		box.messageText.text = message;
		box.titleText.text = title;
		box.onClose = onClose;
		box.okText.text = okText ?? Localization.Format("확인");
		box.cancelText.text = cancelText;
		box.cancelText.gameObject.SetActive(cancelText != null);
	}

	public static void ShowOkCancel(string message, string title, Action<bool> onClose)
	{
		Show(message, title, onClose, Localization.Format("확인"), Localization.Format("취소"));
	}

	public void OnOk()
	{
		Close(true);
	}

	public void OnCancel()
	{
		Close(false);
	}

	void Close(bool isOk)
	{
		Destroy(gameObject);
		if (onClose != null) onClose(isOk);
	}
}
