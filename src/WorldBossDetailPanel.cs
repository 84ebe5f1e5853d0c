/*
 * Shows one world boss in detail: its title, remaining time, finder, the player's points, progress
 * and both rewards. It also shows either an entry button or a reward button, depending on whether
 * the boss has ended. Show stores the WorldBossInfo and activates the panel. OnEnable then hooks
 * the static Player events and binds the entry button; when logged in, it also draws the UI,
 * requests fresh boss data and starts two polling coroutines. Entering sends a start request and
 * launches the stage, and when that stage is won or lost, Complete sends an end request carrying
 * the result point. Data refreshes arrive through UpdatedWorldBossEvent, which swaps in the
 * matching WorldBossInfo and redraws.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections;
using System.Collections.Generic;
using Datas;

public class WorldBossDetailPanel : SceneSingleton<WorldBossDetailPanel> {
    public Text title;
    public Text timeText;
    public Text finderText;
    public Text userNameText;
    public Text pointText;
    public Text progressText;

    public Text battleButtonText;
    public BuyButton battleButton;
    public Button rankListButton;

    public Image challengeRewardIcon;
    public Text challengeRewardText;

    public Image completionRewardIcon;
    public Text completionRewardText;

    public Button rewardButton;
    public Text rewardButtonText;

    public WorldBossResultPanel resultPanel;

    /// <summary>
    /// The boss being shown; each refresh replaces it with the same-id entry from DataManager, so
    /// later reads see the refreshed copy.
    /// </summary>
    WorldBossInfo worldBossInfo;

    public void Show(WorldBossInfo worldBossInfo) {
        // Assigned before SetActive(true) because OnEnable runs on activation and reads
        // worldBossInfo to look up the entry cost.
        this.worldBossInfo = worldBossInfo;

        gameObject.SetActive(true);

        SceneSingleton<ResourceManager>.Instance.PlayUISound("OpenPanel");
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    public void Awake() {
    }

    public void OnEnable() {
        Datas.Player.UpdatedWorldBossEvent += UpdatedWorldBossEvent;
        Datas.Player.VictoryStageEvent += VictoryStageEvent;
        Datas.Player.DefeatStageEvent += DefeatStageEvent;

        // The cost entry is keyed by grade, e.g. equipGrade 3 looks up "PvpBattleTimeWorldBoss3".
        UpgradeBase upgradeBase = UpgradeBase.GetBase("PvpBattleTimeWorldBoss" + worldBossInfo.equipGrade);

        // Entry runs in three steps: a confirm dialog, then the server start request, and only
        // after the server accepts is ConfirmIfCan called on the buy button; a refusal or a
        // locally ended boss leaves it uncalled.
        battleButton.Init(upgradeBase, () => {
            battleButton.ShowConfirmMsgBox(Localization.Format("입장하시겠습니까?"), (isOk) => {
                if (isOk) {
                    EnterBattle((enterOk) => {
                        if (enterOk) {
                            battleButton.ConfirmIfCan();
                        }
                    });
                }
            });
        });

        // Without a login nothing is drawn, refreshed or polled, though the event handlers are
        // still subscribed.
        if (Singleton<AccountManager>.Instance.isLogin) {
            UpdateUI();

            // The loading panel opened here is closed in the callback whatever the error code.
            PrefabSingleton<LoadingPanel>.Instance.StartProcess();
            Singleton<DataManager>.Instance.UpdateWorldBossDatas(1, (errorCode) => {
                PrefabSingleton<LoadingPanel>.Instance.EndProcess();
            });

            // Both coroutines stop when the panel is deactivated, as Unity does for coroutines on
            // an inactive GameObject, and they start again on the next OnEnable.
            StartCoroutine(StartUpdateWorldBoss());
            StartCoroutine(StartTimeChecker());
        }
    }

    /// <summary>
    /// Every 30 seconds, and only while the boss is in its post-end delay period, asks DataManager
    /// for new boss data without a callback; the panel redraws only if UpdatedWorldBossEvent then
    /// fires.
    /// </summary>
    IEnumerator StartUpdateWorldBoss() {
        while(true) {
            yield return new WaitForSeconds(30);
            if (worldBossInfo.IsEndDelayTime()) {
                Singleton<DataManager>.Instance.UpdateWorldBossDatas(1);
            }
        }
    }

    /// <summary>
    /// The events are static, so without unsubscribing a hidden panel would still react to stage
    /// results and send Complete requests.
    /// </summary>
    public void OnDisable() {
        Datas.Player.UpdatedWorldBossEvent -= UpdatedWorldBossEvent;
        Datas.Player.VictoryStageEvent -= VictoryStageEvent;
        Datas.Player.DefeatStageEvent -= DefeatStageEvent;
    }

    /// <summary>
    /// For a world boss stage, the stage's result point for a win is sent as the kill rate; other
    /// stage types are ignored.
    /// </summary>
    void VictoryStageEvent(Stage stage) {
        if(stage.stageType == Stage.StageType.WorldBoss) {
            Complete(stage.GetResultPoint(true));
        }
    }

    void DefeatStageEvent(Stage stage) {
        if (stage.stageType == Stage.StageType.WorldBoss) {
            Complete(stage.GetResultPoint(false));
        }
    }

    void UpdatedWorldBossEvent() {
        UpdateRankDatas();
        UpdateUI();
    }
    

    /// <summary>
    /// Looks up the boss by id in DataManager's list; if no entry matches, the old info is kept.
    /// </summary>
    void UpdateRankDatas() {
        foreach (WorldBossInfo info in Singleton<DataManager>.Instance.worldBossInfos) {
            if (info.id == worldBossInfo.id) {
                worldBossInfo = info;
                break;
            }
        }
    }

    public void UpdateUI() {
        title.text = worldBossInfo.MakeStage().GetFullTitle();
        timeText.text = worldBossInfo.GetRemainTimeText();
        finderText.text = worldBossInfo.GetFinderText();


        userNameText.text = Datas.Player.main.userName;

        string pointMsg = string.Empty;

        // The finder bonus is 1000 points times pointRate, e.g. pointRate 2 gives "2000P"; the
        // line is greyed out unless this player found the boss.
        string finderLabel = Localization.Format("발견자") + string.Format(" {0}P", 1000 * worldBossInfo.pointRate) + "\n";
        if (!worldBossInfo.IsFinder()) {
            finderLabel = finderLabel.ConvertColorText(Color.gray);
        }
        pointMsg += finderLabel;

        // The entry and kill lines each show a count times 10 × pointRate, e.g. 4 entries at
        // pointRate 2 read "4 x 20P"; the total comes from the server rank, not from summing these
        // lines.
        pointMsg += Localization.Format("입장") + string.Format(" {0} x {1}P", worldBossInfo.worldBossRank.battle, 10 * worldBossInfo.pointRate) + "\n";
        pointMsg += Localization.Format("처치") + string.Format(" {0} x {1}P", worldBossInfo.worldBossRank.killRate, 10 * worldBossInfo.pointRate) + "\n";
        pointMsg += string.Format("[{0} {1}P]", Localization.Format("총점"), worldBossInfo.worldBossRank.point);
        pointText.text = pointMsg;

        progressText.text = worldBossInfo.GetProgressText();


        Jewel jewel = worldBossInfo.GetJewel();
        EquipDice equipDice = worldBossInfo.GetEquipDice();
        EquipBase equipBase = equipDice.GetEquipBase();
        // A level-0 Equip is built only to read its displayed hidden level for the completion
        // reward text; it is not given to the player here.
        Equip equip = new Equip(equipBase, 0, equipDice.stage, equipDice.log, false, Ability.PointType.None);

        string rewardMsg = string.Empty;
        string rewardLabel = Localization.Format("섬멸") + " x 1.5";
        // The 1.5 multiplier label is greyed unless isCompleted is exactly true.
        if (worldBossInfo.isCompleted != true ) {
            rewardLabel = rewardLabel.ConvertColorText(Color.gray);
        }

        rewardMsg += jewel.GetName() + "\n";
        // The string shows the rate, the total points and GetJewel's count side by side; the
        // product is not computed here.
        rewardMsg += worldBossInfo.jewelRate + string.Format(" x {0}P", worldBossInfo.worldBossRank.point) + "\n";
        rewardMsg += "= " + Localization.Format("{0}개", jewel.count) + "\n";
        rewardMsg += rewardLabel;
        challengeRewardText.color = jewel.GetColor();
        challengeRewardIcon.sprite = jewel.GetIconSprite();
        challengeRewardText.text = rewardMsg;

        completionRewardText.color = equipDice.GetColor();
        completionRewardText.text = equipDice.GetTitle() + "\n"
            + Localization.Format("품질") + " " + equip.GetDisplayHiddenLv() + "\n"
            + Localization.Format("{0}명", 1);
        completionRewardIcon.sprite = equipDice.GetIconSprite();

        // After the end, the reward button replaces the entry button. During the end delay it is
        // disabled and the rank list is hidden; after that it is enabled only if a reward is due,
        // and otherwise labelled as rewarded or closed.
        if (worldBossInfo.IsEnd()) {
            battleButton.gameObject.SetActive(false);
            rewardButton.gameObject.SetActive(true);
            rewardButtonText.text = Localization.Format("보상받기");

            if (worldBossInfo.IsEndDelayTime()) {
                rewardButton.interactable = false;
                rankListButton.gameObject.SetActive(false);
            }
            else {
                if (worldBossInfo.IsNeedReward()) {
                    rewardButton.interactable = true;
                }
                else {
                    if(worldBossInfo.IsRewarded()) {
                        rewardButtonText.text = Localization.Format("보상완료");
                    } else {
                        rewardButtonText.text = Localization.Format("닫힘");
                    }
                    rewardButton.interactable = false;
                }
                rankListButton.gameObject.SetActive(true);
            }

            battleButtonText.text = string.Empty;
        }
        else {
            battleButton.gameObject.SetActive(true);
            rewardButton.gameObject.SetActive(false);
            rankListButton.gameObject.SetActive(true);

            battleButtonText.text = Localization.Format("입장");
        }

        UpdateQuick();
    }

    void UpdateQuick() {
        timeText.text = worldBossInfo.GetRemainTimeText();
    }

    /// <summary>
    /// Refreshes the remaining-time text at once and then every half second.
    /// </summary>
    IEnumerator StartTimeChecker() {
        while(true) {
            UpdateQuick();
            yield return new WaitForSeconds(.5f);
        }
    }

    public void TouchedRankListButton() {
        SceneSingleton<WorldBossRankList>.Instance.Show(worldBossInfo.id, title.text + " " + Localization.Format("처치 순위"));
    }

    public void TouchedRewardButton() {
        resultPanel.Show(worldBossInfo);
    }

    void EnterBattle(Action<bool> EnterResult) {
        // A locally ended boss gets a message and a redraw without EnterResult being called, so
        // the buy button's confirm step never runs.
        if (worldBossInfo.IsEnd()) {
            MFMsgBox.Show(Localization.Format("차원문이 닫혔습니다"));
            UpdateUI();
            return;
        }

        PrefabSingleton<LoadingPanel>.Instance.StartProcess();
        Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "set_world_boss_rank.php", new Dictionary<string, object>
        {
            { "type", "start" },
            { "infoId", worldBossInfo.id}
        },
        (networkData) => {
            // EnterResult runs before StartStage, so the buy button's ConfirmIfCan happens before
            // the battle begins.
            EnterResult.Invoke(networkData.errorCode == ProtocolError.Ok);

            if (networkData.errorCode == ProtocolError.Ok) {
                SceneSingleton<BattleField>.Instance.StartStage(worldBossInfo.MakeStage());
            }
            else if(networkData.errorCode == ProtocolError.MaintenanceServer) {
                MFMsgBox.Show(Localization.Format("죄송합니다ㅠ\n서버 점검중입니다\n안정적인 서비스를 위해 최선을 다하겠습니다."));
            }
            else if(networkData.errorCode == ProtocolError.WorldBossTimeOver) {
                MFMsgBox.Show(Localization.Format("차원문이 닫혔습니다"));
                // On a server time-over, the data is reloaded, with a retry popup if that load
                // fails.
                UpdateDataLoop();
            }
            else if(networkData.errorCode == ProtocolError.OverBattleCount
                || networkData.errorCode == ProtocolError.UpdatedData)
            {
                MFMsgBox.Show(Localization.Format("입장이 불가능한 차원문 입니다."));
            }
            else {
                MFMsgBox.Show(Localization.Format("서버에 접속할 수 없습니다. 네트웍 연결을 확인해 주세요."));
            }

            // Runs after every branch, closing the loading panel opened before the request.
            PrefabSingleton<LoadingPanel>.Instance.EndProcess();
        }, false, MFHttpManager.CachePolicy.None);
    }

    /// <summary>
    /// On failure, the retry popup's action starts a new attempt whose own StartProcess runs before
    /// EndProcess closes the failed attempt's, so each start is paired with one end.
    /// </summary>
    void UpdateDataLoop() {
        PrefabSingleton<LoadingPanel>.Instance.StartProcess();
        Singleton<DataManager>.Instance.UpdateWorldBossDatas(0, (errorCode) => {
            if (errorCode != ProtocolError.Ok) {
                Singleton<GameManager>.Instance.ShowNetworkRetryPopup(() => {
                    UpdateDataLoop();
                    PrefabSingleton<LoadingPanel>.Instance.EndProcess();
                });
            }
            else {
                PrefabSingleton<LoadingPanel>.Instance.EndProcess();
            }
        });
    }

    /// <summary>
    /// Sends the end request with the result point. On success it refreshes data and logs the kill
    /// rate: Math.Floor to two decimals and then the long cast keep only the integer part, e.g.
    /// 87.456 becomes 87.45 and then 87.
    /// </summary>
    void Complete(decimal killRate) {
        PrefabSingleton<LoadingPanel>.Instance.StartProcess();
        Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "set_world_boss_rank.php", new Dictionary<string, object>
        {
            { "type", "end" },
            { "infoId", worldBossInfo.id},
            { "killRate", killRate }
        },
        (networkData) => {
            if (networkData.errorCode == ProtocolError.Ok) {
                UpdateDataLoop();

                Singleton<GameManager>.Instance.LogEvent("WorldBoss", "Complete", "killRate", (long)(Math.Floor(killRate * 100m) / 100m));
            } else if (networkData.errorCode == ProtocolError.WorldBossTimeOver) {
                UpdateDataLoop();
                MFMsgBox.Show(Localization.Format("차원문이 닫혀 대전이 무효처리 되었습니다."));
            }
            else {
                // Any other error shows a dialog whose button resends the same killRate, so the
                // result is retried rather than dropped; EndProcess below still runs for this
                // failed attempt.
                MFMsgBox.Show(Localization.Format("서버와의 연결이 끊겼습니다.\n네트웍 연결상태를 확인하신 후 다시 시도해 주세요.\n(연결이 안될 경우 데이터가 유실될 수 있습니다)"), string.Empty,
                    (isOk) => {
                        Complete(killRate);
                }, Localization.Format("재시도"));
            }
            PrefabSingleton<LoadingPanel>.Instance.EndProcess();
        }, false, MFHttpManager.CachePolicy.None);
    }
}
