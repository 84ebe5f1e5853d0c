/*
 * Builds the weekly quest tab once. Awake gets the ScrollRect, clears rows left in the content,
 * and creates a QuestListItem for each fixed weekly quest code in display order. Each later enable
 * only resets the scroll to the top, and the rows keep themselves current through Player events.
 */
using MFGame;
using UnityEngine.UI;
using Utils;

public class QuestWeekList : UnityEngine.MonoBehaviour
{
    UnityEngine.UI.ScrollRect scrollRect;

    void Awake()
    {
        scrollRect = GetComponent<UnityEngine.UI.ScrollRect>();
        // Called only here, so the rows are never rebuilt while this object lives.
        InitList();
    }

    void OnEnable()
    {
        // (0, 1) places the view at the top.
        scrollRect.normalizedPosition = new UnityEngine.Vector2(0, 1);
    }

    void OnDisable()
    {
    }

    void InitList()
    {
        foreach (UnityEngine.Transform t in scrollRect.content)
            UnityEngine.Object.Destroy(t.gameObject);

        // Creation order is the on-screen order, and a code without a base gives a row that draws
        // nothing.
        QuestListItem.Create(scrollRect.content, Datas.UpgradeBase.GetBase("QuestWeekReturn"));
        QuestListItem.Create(scrollRect.content, Datas.UpgradeBase.GetBase("QuestWeekTotalStage"));
        QuestListItem.Create(scrollRect.content, Datas.UpgradeBase.GetBase("QuestWeekDayQ10"));
        QuestListItem.Create(scrollRect.content, Datas.UpgradeBase.GetBase("QuestWeekDayQ20"));
        QuestListItem.Create(scrollRect.content, Datas.UpgradeBase.GetBase("QuestWeekDayQ30"));
        QuestListItem.Create(scrollRect.content, Datas.UpgradeBase.GetBase("QuestWeekDayQ40"));
        QuestListItem.Create(scrollRect.content, Datas.UpgradeBase.GetBase("QuestWeekDayQ50"));
        QuestListItem.Create(scrollRect.content, Datas.UpgradeBase.GetBase("QuestWeekDayQ60"));
    }
}
