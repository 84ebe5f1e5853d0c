using System;
using UnityEngine;
using UnityEngine.UI;
using Datas;

/// <summary>
/// A button that buys one level of an UpgradeBase: it shows the price, and a tap runs the given action.
/// </summary>
public class BuyButton : MonoBehaviour
{
	public Text priceText;
	UpgradeBase upgradeBase;
	Action onTouched;

	public void Init(UpgradeBase upgradeBase, Action onTouched)
	{
		this.upgradeBase = upgradeBase;
		this.onTouched = onTouched;
		priceText.text = PriceTitle();
	}

	public void TouchedButton()
	{
		onTouched();
	}

	/// <summary>
	/// Asks; on OK pays the price if the player has it, then runs onConfirmed and after.
	/// </summary>
	public void ConfirmQuestionWithAfterAction(string question, Action onConfirmed, Action after = null)
	{
		ShowConfirmMsgBox(question, (bool isOk) => {
			if (isOk && Pay())
			{
				onConfirmed();
				if (after != null) after();
			}
		});
	}

	/// <summary>
	/// Asks only when the player holds the price; otherwise shows the shortage box and onClose does not run.
	/// </summary>
	public void ShowConfirmMsgBox(string question, Action<bool> onClose)
	{
		if (!CanPay()) return;
		MFMsgBox.ShowOkCancel(question + "\n" + PriceTitle(), string.Empty, onClose);
	}

	/// <summary>
	/// Pays when the player can.
	/// </summary>
	public void ConfirmIfCan()
	{
		Pay();
	}

	bool CanPay()
	{
		if (Player.main.GetJewel(upgradeBase.jewelType) >= upgradeBase.GetLvUpPrice(-1)) return true;
		MFMsgBox.Show(Localization.Format("{0}이(가) 부족합니다.", new Jewel(upgradeBase.jewelType, 0, string.Empty).GetName()));
		return false;
	}

	bool Pay()
	{
		if (!CanPay()) return false;
		Player.main.AddJewel(-upgradeBase.GetLvUpPrice(-1), upgradeBase.jewelType, upgradeBase.code, reason: "Buy");
		upgradeBase.LevelUp();
		priceText.text = PriceTitle();
		return true;
	}

	string PriceTitle()
	{
		return new Jewel(upgradeBase.jewelType, upgradeBase.GetLvUpPrice(-1), string.Empty).GetTitle();
	}
}
