/*
 * Parent quest panel with tab toggles. It plays a sound whenever a tab turns on, shows reset help
 * for the daily or weekly tab, and on each enable switches the treasure bar, runs the reset check
 * and counts one login toward the daily login quest.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;
using MilkShake;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;
using Encrypt;

public class QuestList : MonoBehaviour
{
    public List<UITab> tabs;

    private void Start()
    {
        foreach (var tab in tabs)
        {
            // Every tab shares one listener, which reacts only to the on state.
            tab.onValueChanged.AddListener(OnToggleStateChanged);
        }

        // Plays the open sound once at start, as if a tab had just turned on.
        OnToggleStateChanged(true);
    }

    void OnToggleStateChanged(bool state)
    {
        if (state)
            SceneSingleton<ResourceManager>.Instance.PlayUISound("OpenSubPanel");
    }

    public void TouchedHelp(Transform target)
    {
        // Going by the help texts, tabs[0] is daily and tabs[1] weekly, and any other tab shows no
        // help.
        if (tabs[0].isOn)
            SceneSingleton<SimpleInfoPopup>.Instance.ShowTextOnly(target.position, Localization.Format("일일퀘스트는 매일 자정에\n초기화 됩니다"));
        else if (tabs[1].isOn)
            SceneSingleton<SimpleInfoPopup>.Instance.ShowTextOnly(target.position, Localization.Format("주간퀘스트는 매주 일요일에\n초기화 됩니다"));
    }

    void OnEnable()
    {
        SceneSingleton<TreasureBar>.Instance.ReplaceVisibleType(TreasureBar.VisibleType.UpGrade);
        // The reset check runs before the login count is added, so the increment comes after any
        // reset that check makes.
        Datas.Player.main.CheckForResetTimeContents();
        Datas.Player.main.AddQuestValue("QuestDayLogin", 1);
        UpdateUI();
    }

    void OnDisable()
    {
    }

    void UpdateUI()
    {
    }
}
