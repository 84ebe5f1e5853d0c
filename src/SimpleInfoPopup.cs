using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A small popup at a place on the screen: a text, or an icon, title and description.
/// </summary>
public class SimpleInfoPopup : SceneSingleton<SimpleInfoPopup>
{
	public Image iconImage;
	public Text titleText;
	public Text descriptionText;

	public void ShowTextOnly(Vector3 position, string text)
	{
		Show(position, null, string.Empty, text, Color.white);
		iconImage.gameObject.SetActive(false);
		titleText.gameObject.SetActive(false);
	}

	public void Show(Vector3 position, Sprite icon, string title, string description, Color color)
	{
		transform.position = position;
		iconImage.gameObject.SetActive(true);
		titleText.gameObject.SetActive(true);
		iconImage.sprite = icon;
		titleText.text = title;
		titleText.color = color;
		descriptionText.text = description;
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
