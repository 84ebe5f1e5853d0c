/// <summary>
/// Panel for entering a referrer name once. Show instantiates it from Resources, focuses the input
/// and draws it. UpdateUI switches between the completed state and the input state depending on
/// whether Player.main.recommender is above zero. TouchedStart checks the name locally, then sends
/// it to the server. On success it stores the returned id, grants 100 diamonds, logs the event and
/// redraws, and an unknown name shows a message. Sharing posts a text carrying the player's name,
/// and Hide destroys the panel.
/// </summary>
public class RecommenderInputPanel : UnityEngine.MonoBehaviour
{
    public UnityEngine.UI.Text title;
    public UnityEngine.UI.InputField userNameInputField;
    public UnityEngine.UI.Text userNameText;
    public UnityEngine.UI.Button okButton;

    static public void Show()
    {
        var go = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<UnityEngine.GameObject>("Prefabs/UI/RecommenderInputPanel"));
        var recommenderInputPanel = go.GetComponent<RecommenderInputPanel>();
        // Activating and selecting the field puts the cursor in it as soon as the panel appears.
        recommenderInputPanel.userNameInputField.ActivateInputField();
        recommenderInputPanel.userNameInputField.Select();
        recommenderInputPanel.UpdateUI();
    }

    public void Start()
    {
    }

    public void UpdateUI()
    {
        // Any positive id counts as already set, which hides the input and disables OK.
        if (Datas.Player.main.recommender > 0)
        {
            title.text = Localization.Format("추천인 입력완료");
            okButton.interactable = false;
            userNameInputField.gameObject.SetActive(false);
        }
        else
        {
            title.text = Localization.Format("추천인을 입력해주세요.");
            okButton.interactable = true;
            userNameInputField.gameObject.SetActive(true);
        }
    }

    public void TouchedStart()
    {
        // Checks run in order: empty input, then characters other than letters and digits, then
        // the player's own name, each stopping with a message before any request.
        if (userNameInputField.text.Length < 1)
        {
            MFMsgBox.Show(Localization.Format("추천인을 입력해주세요."), "알림", (isOk) => { });
            return;
        }
        else if (userNameInputField.text.IsLangOrDigit() == false)
        {
            MFMsgBox.Show(Localization.Format("특수문자나 공백은 사용할 수 없습니다"), "알림", (isOk) => { });
            return;
        }
        else if ((CodeStage.AntiCheat.ObscuredTypes.ObscuredString)userNameInputField.text == Datas.Player.main.userName)
        {
            MFMsgBox.Show(Localization.Format("본인을 추천인으로 입력할 수 없습니다"), "알림", (isOk) => { });
            return;
        }

        PrefabSingleton<LoadingPanel>.Instance.StartProcess();
        var param = new System.Collections.Generic.Dictionary<string, object>();

        param["userName"] = userNameInputField.text;

        Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "set_recommender.php", param, (networkData) =>
        {
            if (networkData.errorCode == ErrorCode.None)
            {
                // The id comes from the server response, so UpdateUI switches to the completed
                // state after this.
                Datas.Player.main.recommender = System.Convert.ToInt64(networkData.items["recommender"]);
                Datas.Player.main.AddJewel(100, Datas.Jewel.Type.Diamond, string.Empty, "Recommender", true);

                //추천인
                Singleton<GameManager>.Instance.LogEvent("Setting", "SetRecommender");
                UpdateUI();
            }
            else if (networkData.errorCode == ErrorCode.RecommenderNotExist)
            {
                MFMsgBox.Show(Localization.Format("존재하지 않는 닉네임입니다.\n추천인의 닉네임을 다시 확인해 주세요"), "알림", (isOk) => { });
            }

            PrefabSingleton<LoadingPanel>.Instance.EndProcess();
        }, true);
    }

    public void TouchedShareButton()
    {
        // This jewel only supplies the colored title for the message, and nothing is granted here.
        var jewel = new Datas.Jewel(Datas.Jewel.Type.Diamond, 50, "Recommender");
        MFMsgBox.Show(Localization.Format("게임을 카톡이나 SNS로 소문내 보세요! 추천인으로 입력될 때마다\n{0}을 소식함으로 보내드립니다.(최대 30명 제한)", jewel.GetColorTitle()), string.Empty, (isOk) =>
        {
            if (isOk)
            {
                //추천인
                Singleton<GameManager>.Instance.LogEvent("Setting", "ShareRecommender");
                var nativeShare = new NativeShare();

                // The player's own userName is placed in the text as the referrer name that others
                // would enter.
                nativeShare.ShareText(Localization.Format("[방치형RPG] 무한원정대\n추천인 : {0}\n구글플레이 http://download.example/android\niOS앱스토어 http://download.example/ios", Datas.Player.main.userName));

                //공유하기
                Singleton<GameManager>.Instance.LogEvent("Setting", "Share");
            }
        }, Localization.Format("확인"), Localization.Format("취소"));
    }

    public void TouchedCancelButton()
    {
        Hide();
    }

    public void Hide()
    {
        // The panel is destroyed rather than hidden, and Show always makes a new instance.
        UnityEngine.Object.Destroy(gameObject);
    }
}
