/*
 * One quest row bound to an UpgradeBase. Create loads the prefab from Resources, assigns the base,
 * parents and activates the row, then draws it. While enabled, the row listens to Player quest and
 * mail events: quest events redraw only for a matching code, and mail events always redraw.
 * UpdateUI shows either the completed state at max level or progress, reward amount and a claim
 * button that works only once the target is reached.
 */
using System;
using Datas;
using Object = UnityEngine.Object;
using UnityEngine.UI;

public class QuestListItem : UnityEngine.MonoBehaviour
{
    public Image iconImage;
    public Text titleText;
    public Text descriptionText;
    public Image fillImage;
    public Button rewardButton;
    public Text buttonText;
    public Image rewardTreasureIcon;
    public Text rewardValueText;
    public Image dim;

    Datas.UpgradeBase upgradeBase;

    static public QuestListItem Create(UnityEngine.Transform parent, Datas.UpgradeBase upgradeBase)
    {
        var questListItemGo = Object.Instantiate(UnityEngine.Resources.Load<UnityEngine.GameObject>("Prefabs/UI/QuestListItem"));
        var questListItem = questListItemGo.GetComponent<QuestListItem>();
        // Assigned before SetActive and UpdateUI, so those draws see the base.
        questListItem.upgradeBase = upgradeBase;

        questListItemGo.transform.SetParent(parent, false);
        questListItemGo.SetActive(true);
        questListItem.UpdateUI();

        return questListItem;
    }

    void OnEnable()
    {
        // Subscriptions are paired with removals in OnDisable, so a hidden or destroyed row gets
        // no further events.
        Datas.Player.UpdatedQuestEvent += UpdatedQuestEvent;
        Datas.Player.UpdatedMailEvent += UpdatedMailEvent;

        UpdateUI();
    }

    void OnDisable()
    {
        Datas.Player.UpdatedQuestEvent -= UpdatedQuestEvent;
        Datas.Player.UpdatedMailEvent -= UpdatedMailEvent;
    }

    void UpdatedMailEvent()
    {
        UpdateUI();
    }

    void UpdateUI()
    {
        // When the prefab is saved active, OnEnable runs inside Instantiate before upgradeBase is
        // set, and this check covers that draw.
        if (upgradeBase == null)
            return;

        if (upgradeBase.isMaxLevel(-1))
        {
            // At max level the title uses the previous level's value, and the claim button is
            // hidden.
            titleText.text = string.Format(upgradeBase.name, upgradeBase.GetValue(upgradeBase.currentLevel - 1));
            fillImage.fillAmount = 1;
            descriptionText.text = Localization.Format("보상완료");
            rewardButton.gameObject.SetActive(false);
        }
        else
        {
            double questValue = Datas.Player.main.questValues[upgradeBase.code];
            double nextValue = upgradeBase.GetValue(-1);
            // For example, progress 3 with target 5 gives 0.6 and "3 / 5", leaves the button
            // non-interactable and shows the dim. Progress 7 gives 1.4, which is clamped to a full
            // bar, and enables the button.
            double fillPercent = (float)questValue / (float)nextValue;
            if (fillPercent > 1) fillPercent = 1;
            titleText.text = string.Format(upgradeBase.name, nextValue);
            fillImage.fillAmount = (float)(fillPercent);
            descriptionText.text = questValue + " / " + nextValue;
            rewardButton.interactable = questValue >= nextValue;
            dim.enabled = !rewardButton.interactable;
            rewardTreasureIcon.sprite = SceneSingleton<ResourceManager>.Instance.GetJewelSprite(upgradeBase.jewelType);

            double rewardValue = upgradeBase.GetLvUpPrice(-1);
            rewardValueText.text = rewardValue.ToString();

            MailData mailData;
            // Only codes starting with "QuestDay" get the event suffix, for example "50 x2" while
            // a QuestEvent mail event is active.
            if (upgradeBase.code.StartsWith("QuestDay") && Singleton<DataManager>.Instance.mailEvents.TryGetValue("QuestEvent", out mailData))
                rewardValueText.text += " x" + mailData.rewardValue;

            rewardButton.gameObject.SetActive(true);
        }
    }

    public void TouchedRewardButton()
    {
        // Redraws right away after claiming, so the row shows the next level or the completed
        // state.
        Datas.Player.main.RewardQuest(upgradeBase.code);
        UpdateUI();
    }

    void UpdatedQuestEvent(string code)
    {
        if (upgradeBase != null && (upgradeBase.code == code))
            UpdateUI();
    }
}
