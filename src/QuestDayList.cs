/*
 * Builds the daily quest tab once. Awake finds the ScrollRect, removes rows left in the content,
 * and adds one QuestListItem per fixed daily quest code. Later enables only scroll back to the
 * top, and each item refreshes itself through Player events.
 */
using MFGame;
using UnityEngine.UI;
using Utils;

public class QuestDayList : UnityEngine.MonoBehaviour
{
    UnityEngine.UI.ScrollRect scrollRect;

    void Awake()
    {
        scrollRect = GetComponent<UnityEngine.UI.ScrollRect>();
        // Runs only in Awake, so the rows are made once for the life of this object.
        InitList();
    }

    void OnEnable()
    {
        // (0, 1) returns the view to the top of the list.
        scrollRect.normalizedPosition = new UnityEngine.Vector2(0, 1);
    }

    void OnDisable()
    {
    }

    void InitList()
    {
        foreach (UnityEngine.Transform t in scrollRect.content)
            UnityEngine.Object.Destroy(t.gameObject);

        // Call order is display order. Each base is passed on as GetBase returns it, and
        // QuestListItem draws nothing for a null base.
        QuestListItem.Create(scrollRect.content, Datas.UpgradeBase.GetBase("QuestDayLogin"));
        QuestListItem.Create(scrollRect.content, Datas.UpgradeBase.GetBase("QuestDayReturn"));
        QuestListItem.Create(scrollRect.content, Datas.UpgradeBase.GetBase("QuestDayWeekDungeon"));
        QuestListItem.Create(scrollRect.content, Datas.UpgradeBase.GetBase("QuestDayTreasureDungeon"));
        QuestListItem.Create(scrollRect.content, Datas.UpgradeBase.GetBase("QuestDayPvP"));
        QuestListItem.Create(scrollRect.content, Datas.UpgradeBase.GetBase("QuestDayPvPStreak"));
        QuestListItem.Create(scrollRect.content, Datas.UpgradeBase.GetBase("QuestDayDisassemblyEquip"));
        QuestListItem.Create(scrollRect.content, Datas.UpgradeBase.GetBase("QuestDayKillBoss"));
        QuestListItem.Create(scrollRect.content, Datas.UpgradeBase.GetBase("QuestDayTotalStage"));
        QuestListItem.Create(scrollRect.content, Datas.UpgradeBase.GetBase("QuestDayOpenBox"));
    }
}
