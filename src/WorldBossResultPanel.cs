/*
 * Shows the outcome of an ended world boss: the jewel reward, the winner and a reward button. For
 * an uncleared boss the failure is shown at once. For a cleared one, the winner slot is blanked
 * and the ranking is fetched; then either the winner is shown directly, or a draw animation cycles
 * through names until it stops on the winner and flashes the screen. Claiming grants the equip to
 * the winner and the jewel to the player, records the boss id and raises UpdatedWorldBossEvent.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;
using Datas;

public class WorldBossResultPanel : MonoBehaviour {
    public Text jewelText;

    public Text winnerText;
    public Text winnerKillRateText;

    public Button rewardButton;
    public Text rewardButtonText;

    public Image whiteImage;

    WorldBossInfo worldBossInfo;
    List<WorldBossRank> worldBossRanks = new List<WorldBossRank>();

    public void Show(WorldBossInfo worldBossInfo) {
        gameObject.SetActive(true);

        this.worldBossInfo = worldBossInfo;

        // The flash overlay starts hidden; only StartBrightAnimation shows it.
        whiteImage.gameObject.SetActive(false);

        if(worldBossInfo.isCompleted != true) {
            UpdateUI(true);
        }
        else {
            UpdateUI(false);
            RequestRankList();
        }

        SceneSingleton<ResourceManager>.Instance.PlayUISound("OpenSubPanel");
    }

    void RequestRankList() {
        PrefabSingleton<LoadingPanel>.Instance.StartProcess();
        Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "get_world_boss_ranks_simple.php", new Dictionary<string, object>
        {
            { "infoId", worldBossInfo.id}
        },
        (networkData) => {
            if (networkData.errorCode == ProtocolError.Ok) {
                worldBossRanks.Clear();

                object[] ranksObject = (object[])networkData.items["worldBossRanks"];
               
                foreach (object rank in ranksObject) {
                    worldBossRanks.Add((Datas.WorldBossRank)rank);
                }

                // A reward already taken shows its winner at once, without the draw.
                if (worldBossInfo.IsRewarded()) {
                    UpdateUI(true);
                }
                else {
                    StartCoroutine(StartWinnerDice());
                }
            }
            else {
                MFMsgBox.Show(Localization.Format("서버에 접속할 수 없습니다. 네트웍 연결을 확인해 주세요."));
            }

            PrefabSingleton<LoadingPanel>.Instance.EndProcess();
        }, false, MFHttpManager.CachePolicy.None);
    }

    /// <summary>
    /// Steps backwards through the ranks, wrapping to the end. Each name's delay is killRate / 30,
    /// but a name is shown only once the accumulated delay passes 0.03 s, and the wait is capped at
    /// 1 s; e.g. killRate 60 gives 2 s and is shown for 1 s, while killRate 0.6 gives 0.02 s and
    /// may be skipped.
    /// </summary>
    IEnumerator StartWinnerDice() {
        int i = worldBossRanks.Count;
        bool isEndFirstLooping = false;
        float totaltime = 0;

        float skipDelaySum = 0f;

        while (true) {            
            i--;

            if (i < 0) {
                i = worldBossRanks.Count - 1;
                isEndFirstLooping = true;
            }

            float killRate = worldBossRanks[i].killRate;
            float delay = killRate/30;

            totaltime += delay;

            skipDelaySum += delay;

            if(skipDelaySum > 0.03f) {
                skipDelaySum = 0f;

                if (delay > 1)
                    delay = 1;

                UpdateWinnerUI(worldBossRanks[i]);

                yield return new WaitForSeconds(delay);
            }

            // Stops only after one full pass, with more than 3 s of uncapped delay in total, and
            // while on the winner's entry.
            if(isEndFirstLooping && totaltime > 3 && worldBossRanks[i].playerId == worldBossInfo.winnerId ) {
                StartCoroutine(StartBrightAnimation());
                UpdateUI(true);
                break;
            }
        }
    }

    /// <summary>
    /// Fades the white overlay from alpha 1 to 0 in 31 steps of 0.03 s, about 0.93 s in all.
    /// </summary>
    IEnumerator StartBrightAnimation() {
        SceneSingleton<ResourceManager>.Instance.PlayUISound("GradeUp");

        whiteImage.gameObject.SetActive(true);
            for (int i = 0; i <= 30; i++) {
                float alpha = 1f - (i / 30f);
                whiteImage.color = new Color(1, 1, 1, alpha);
                yield return new WaitForSeconds(0.03f);
            }
        whiteImage.gameObject.SetActive(false);
    }

    public void UpdateWinnerUI(WorldBossRank rank) {
        winnerText.text = rank.userName;
        winnerKillRateText.text = string.Format("{0} {1}", rank.killRate, Localization.Format("처치"));
    }

    /// <summary>
    /// With containWinner false, shows the drawing state with a disabled button. With true, shows
    /// either the failure text or the winner in gold, plus a reward button enabled only when a
    /// reward is due.
    /// </summary>
    public void UpdateUI(bool containWinner) {
        Jewel jewel = worldBossInfo.GetJewel();

        jewelText.text = jewel.GetName() + "\n" + jewel.count;
        jewelText.color = jewel.GetColor();

        if (containWinner) {
            if (worldBossInfo.isCompleted != true) {
                winnerText.text = Localization.Format("섬멸실패");
                winnerKillRateText.text = string.Empty;
            }
            else {
                winnerText.color = winnerKillRateText.color = new Color32(219, 183, 35, 255);
                UpdateWinnerUI(worldBossRanks.Find((x) => { return x.playerId == worldBossInfo.winnerId; }));
            }

            if (worldBossInfo.IsNeedReward()) {
                rewardButton.interactable = true;
                rewardButtonText.text = Localization.Format("보상받기");
            }
            else {
                rewardButton.interactable = false;
                rewardButtonText.text = Localization.Format("닫힘");
            }
        }
        else {
            winnerText.text = "?";
            winnerKillRateText.text = string.Empty;
            winnerText.color = winnerKillRateText.color = new Color32(126, 126, 126, 255);
            rewardButtonText.text = Localization.Format("추첨중");
            rewardButton.interactable = false;


        }
    }

    public void TouchedCloseButton() {
        gameObject.SetActive(false);
    }

    public void TouchedRewardButton() {
        // Returns without granting anything when no reward is due.
        if(worldBossInfo.IsNeedReward() == false) {
            return;
        }

        // The equip goes only to the winner. A full bag returns before any reward is added, so the
        // jewel is held back too.
        if (worldBossInfo.winnerId == worldBossInfo.worldBossRank.playerId) {
            if (Player.main.IsEquipSpace(1) == false) {
                MFMsgBox.Show(Localization.Format("장비가방이 가득 찼습니다. 필요없는 장비를 분해해주세요"));
                return;
            }

            var equipDice = worldBossInfo.GetEquipDice();
            EquipBase equipBase = equipDice.GetEquipBase();
            Player.main.AddEquip(new Equip(equipBase, 0, equipDice.stage, equipDice.log, false, Ability.PointType.None), false);
        }

        var jewel = worldBossInfo.GetJewel();
        Player.main.AddJewel(jewel.count, jewel.type, jewel.code, jewel.log, true);

        // The id is recorded before the event is raised, so subscribed panels such as
        // WorldBossListItem and WorldBossDetailPanel redraw after the claim is stored.
        Player.main.worldBossRewardedKeys.Add(worldBossInfo.id);

        Player.UpdatedWorldBossEvent();

        TouchedCloseButton();
    }
}
