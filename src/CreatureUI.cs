using UnityEngine;
using UnityEngine.UI;
using Datas;

/// <summary>
/// A creature's name and HP on the world canvas's middle layer (from the pool).
/// </summary>
public class CreatureUI : MonoBehaviour
{
	public Text text;
	Creature creature;

	public static CreatureUI Create(Creature creature)
	{
		GameObject uiObject = PoolingSystem.Instance.InstantiateAPS("CreatureUI");
		uiObject.transform.SetParent(SceneSingleton<WorldCanvas>.Instance.middleUI, false);
		CreatureUI ui = uiObject.GetComponent<CreatureUI>();
		ui.creature = creature;
		uiObject.SetActive(true);
		return ui;
	}

	void Update()
	{
		text.text = Localization.Format(creature.creatureBase.name) + " " + CurrencyConverter.ToExtensionCurrencyString(creature.hp);
	}

	/// <summary>
	/// true puts it back in the pool.
	/// </summary>
	public void SetDeactive(bool isDeactive)
	{
		if (isDeactive)
			gameObject.DestroyAPS();
		else
			gameObject.SetActive(true);
	}
}
