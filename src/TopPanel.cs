/*
 * Rewrites the gold and diamond counts from Player.main every frame, and shows a victory or defeat
 * notice from the stage events until the next stage arrival hides it. Handlers are added on enable
 * and removed on disable, so a disabled bar gets no events.
 */
using UnityEngine.UI;
using Datas;

/// <summary>
/// The top bar: gold and diamonds, and the notice of a stage's result.
/// </summary>
public class TopPanel : SceneSingleton<TopPanel>
{
	public Text goldText;
	public Text diamondText;
	public Text resultNoticeText;

	void OnEnable()
	{
		Player.ArrivedStageEvent += HideResultNotice;
		Player.VictoryStageEvent += ShowVictory;
		Player.DefeatStageEvent += ShowDefeat;
		// Enabling always starts with the notice hidden.
		HideResultNotice();
	}

	void OnDisable()
	{
		Player.ArrivedStageEvent -= HideResultNotice;
		Player.VictoryStageEvent -= ShowVictory;
		Player.DefeatStageEvent -= ShowDefeat;
	}

	void Update()
	{
		goldText.text = CurrencyConverter.ToExtensionCurrencyString(Player.main.GetJewel(Jewel.Type.Gold));
		diamondText.text = CurrencyConverter.ToExtensionCurrencyString(Player.main.GetJewel(Jewel.Type.Diamond));
	}

	void ShowVictory(Stage stage)
	{
		resultNoticeText.text = Localization.Format("승리");
		resultNoticeText.gameObject.SetActive(true);
	}

	void ShowDefeat(Stage stage)
	{
		resultNoticeText.text = Localization.Format("패배");
		resultNoticeText.gameObject.SetActive(true);
	}

	/// <summary>
	/// The stage is ignored; both overloads only hide the notice.
	/// </summary>
	void HideResultNotice(Stage stage)
	{
		HideResultNotice();
	}

	public void HideResultNotice()
	{
		resultNoticeText.gameObject.SetActive(false);
	}
}
