/*
 * One entry in the world boss list. Create instantiates the prefab under a parent and draws it.
 * The item then redraws on UpdatedWorldBossEvent and, while no reward is pending, refreshes its
 * time and progress text every half second. Tapping open checks the entry rule and hands the boss
 * to WorldBossDetailPanel.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections;
using System.Collections.Generic;
using Datas;

public class WorldBossListItem : MonoBehaviour {
    public Text title;
    public Text description;
    public Text finderText;

    public Image frameImage;
    public WorldBossInfo worldBossInfo;

    public Button openButton;
    public Text openButtonText;
    public Image lockIcon;

    readonly int LimitStage = 500;

    public static WorldBossListItem Create(WorldBossInfo worldBossInfo, Transform parent) {
        GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/UI/WorldBossListItem"));
        WorldBossListItem item = go.GetComponent<WorldBossListItem>();
        item.worldBossInfo = worldBossInfo;
        go.transform.SetParent(parent, false);

        go.SetActive(true);

        item.UpdateUI();

        return item;
    }

    void OnEnable() {
        Player.UpdatedWorldBossEvent += UpdatedWorldBossEvent;
        // The description coroutine starts only when no reward is pending; once a reward is due,
        // the text stays fixed.
        if(!worldBossInfo.IsNeedReward()) {
            StartCoroutine(StartUpdateDescription());
        }
    }

    void OnDisable() {
        Player.UpdatedWorldBossEvent -= UpdatedWorldBossEvent;
    }

    void UpdatedWorldBossEvent() {
        UpdateUI();
    }

    /// <summary>
    /// Entry needs a topClearStage of at least 500 or being the finder, e.g. a player who has
    /// cleared 499 and is not the finder is locked out.
    /// </summary>
    public bool CanEnter() {
        return Player.main.topClearStage >= LimitStage
            || worldBossInfo.IsFinder();
    }

    public void UpdateButton() {
        lockIcon.gameObject.SetActive(!CanEnter());

        // An ended boss gets a white button, with the text coloured by whether a reward is due; an
        // open boss gets a fixed red button with light text.
        if(worldBossInfo.IsEnd()) {
            openButton.image.color = Color.white;
            openButtonText.color = Color.white;

            if(worldBossInfo.IsNeedReward()) {
                openButtonText.color = Jewel.GetColor(Jewel.Type.HeroBook);
                openButtonText.text = Localization.Format("보상받기");
            }
            else {
                openButtonText.color = Color.gray;
                openButtonText.text = Localization.Format("닫힘");
            }
        } else {
            openButton.image.color = new Color32(211, 96, 96, 255);
            openButtonText.color = new Color32(210, 187, 163, 255);
            openButtonText.text = Localization.Format("입장");
        }
    }

    void UpdateDescription() {
        if(!worldBossInfo.IsNeedReward()) {
            description.text = worldBossInfo.GetRemainTimeText()
                + "\n" + worldBossInfo.GetProgressText();
        } else {
            description.text = Localization.Format("종료된 차원문은 24시간 후에 사라집니다").ConvertColorText(Color.gray);
        }
    }

    /// <summary>
    /// Waits before the first tick because UpdateUI has already drawn the text. When a reward
    /// becomes due, it redraws fully once and stops, matching OnEnable's rule.
    /// </summary>
    IEnumerator StartUpdateDescription() {
        while(true) {
            yield return new WaitForSeconds(.5f);
            if(!worldBossInfo.IsNeedReward()) {
                UpdateDescription();
            }
            else {
                UpdateUI();
                break;
            }
        }
    }

    public void UpdateUI() {
        var stage = worldBossInfo.MakeStage();
        frameImage.color = worldBossInfo.GetEquipDice().GetColor();
        title.text = stage.GetFullTitle();
        finderText.text = worldBossInfo.GetFinderText();


        UpdateButton();
        UpdateDescription();
    }

    public void TouchedOpenButton() {
        if(!CanEnter()) {
            MFMsgBox.Show(Localization.Format("{0}스테이지 완료 후 입장할 수 있습니다", LimitStage));
            return;
        }

        SceneSingleton<WorldBossDetailPanel>.Instance.Show(worldBossInfo);
    }
}
