// The example host: does for the game's scripts what Unity does (scenes, prefabs, the frame loop, taps), and no more.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
	public static GameServer.Server server;

	/// <summary>
	/// Settings, scenes and prefabs; starts the game server stand-in when no address is given.
	/// </summary>
	public static void Setup(string serverUrl = null, string deviceId = "debug-device", string userId = null, string email = null, string lang = "en")
	{
		if (serverUrl == null)
		{
			if (server == null) server = GameServer.Server.Start(0);
			serverUrl = server.Url;
		}
		// Setup must run before LoadScene, since the scenes are registered below; these values are
		// process-wide statics, so a second Setup overwrites them for everything already running.
		GameManager.serverUrl = serverUrl;
		SystemInfo.deviceUniqueIdentifier = deviceId;
		Social.standInUserId = userId;
		Social.standInEmail = email;
		Localization.Instance.localCode = lang;
		// Each Setup gets a new, empty save folder under the temp path, named by a fresh GUID, so
		// data saved by an earlier run is never read back.
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-host-" + Guid.NewGuid().ToString("N"));

		// The lambda lists the objects that make up the scene, in creation order: a bare canvas
		// with a title label, the Intro script and the fade panel.
		SceneManager.Register("Intro", () => {
			Transform canvas = Build("Canvas", null, new Type[0]).transform;
			// The label text is set in init, so it is in place before Build activates the object.
			Build("Title", canvas, new[] { typeof(Text), typeof(LocalText) }, g => g.GetComponent<Text>().text = "게임 시작");
			Build("Intro", canvas, new[] { typeof(Intro) });
			Build("FadeInOutPanel", canvas, new[] { typeof(Image), typeof(FadeInOutPanel) });
		});
		SceneManager.Register("World", () => {
			Build("Main Camera", null, new[] { typeof(Camera) });
			// The world canvas is parented under a scaler object, and its init adds three empty
			// children named BackUI, MiddleUI and FrontUI.
			Build("WorldCanvas", Build("WorldCanvasScaler", null, new[] { typeof(CanvasScaler) }).transform, new[] { typeof(Canvas), typeof(WorldCanvas) },
				g => { foreach (string layer in new[] { "BackUI", "MiddleUI", "FrontUI" }) Build(layer, g.transform, new Type[0]); });
			Build("BattleField", null, new[] { typeof(BattleField) });
			Build("ResourceManager", null, new[] { typeof(ResourceManager) });
			Build("WorldManager", null, new[] { typeof(WorldManager) });
			Transform canvas = Build("Canvas", null, new[] { typeof(UICanvas) }).transform;
			Build("Title", canvas, new[] { typeof(Text), typeof(LocalText) }, g => g.GetComponent<Text>().text = "게임 시작");
			Build("TopPanel", canvas, new[] { typeof(TopPanel) });
			Build("TreasureBar", canvas, new[] { typeof(TreasureBar) });
			// listCounts gives the tabs list three child tabs. Init puts them in one ToggleGroup
			// and turns the first one on, so the list starts with a tab selected.
			Build("DungeonList", canvas, new[] { typeof(DungeonList) }, g => {
				ToggleGroup group = g.AddComponent<ToggleGroup>();
				foreach (UITab tab in g.GetComponent<DungeonList>().tabs) tab.group = group;
				g.GetComponent<DungeonList>().tabs[0].isOn = true;
			}, new Dictionary<string, int>() { { "tabs", 3 } });
			// The panel is built inactive. The kill and remain texts are created as direct
			// children of the panel root, so init moves them under monsterPanel and keeps their
			// local transforms.
			Build("DungeonDetailPanel", canvas, new[] { typeof(DungeonDetailPanel) }, g => {
				DungeonDetailPanel panel = g.GetComponent<DungeonDetailPanel>();
				panel.monsterKillText.transform.SetParent(panel.monsterPanel.transform, false);
				panel.monsterRemainText.transform.SetParent(panel.monsterPanel.transform, false);
			}, new Dictionary<string, int>() { { "heroItems", 5 } }, false);
			// These popups start inactive until something opens them, and Find still reaches them
			// through its fallback to inactive objects.
			Build("GradeBoxPanel", canvas, new[] { typeof(GradeBoxPanel) }, null, null, false);
			Build("SimpleInfoPopup", canvas, new[] { typeof(SimpleInfoPopup) }, null, null, false);
			Build("BotBlockPanel", canvas, new[] { typeof(BotBlockPanel) }, null, null, false);
			Build("BottomPanel", canvas, new[] { typeof(BottomPanel) });
			// Both toggles call the panel's handlers whenever they change, and the new value is
			// ignored.
			Build("DebugPanel", canvas, new[] { typeof(DebugPanel) }, g => {
				DebugPanel panel = g.GetComponent<DebugPanel>();
				panel.autoStatToggle.onValueChanged.AddListener(on => panel.ChangedAutoStat());
				panel.debugToggle.onValueChanged.AddListener(on => panel.ChangedDebugMode());
			});
			// noEquipPanel is a GameObject child that Build creates, so it gets a Text here. Then
			// one button is made for each value of the button Type enum, each with Text and Active
			// children, and added to typeButtons.
			Build("EquipManageList", canvas, new[] { typeof(EquipManageList) }, g => {
				EquipManageList list = g.GetComponent<EquipManageList>();
				list.noEquipPanel.AddComponent<Text>();
				foreach (EquipManageList.EquipTypeButton.Type type in Enum.GetValues(typeof(EquipManageList.EquipTypeButton.Type)))
				{
					GameObject button = Build(type + "Button", g.transform, new[] { typeof(Button) });
					Build("Text", button.transform, new[] { typeof(Text) });
					Build("Active", button.transform, new[] { typeof(Image) });
					list.typeButtons.Add(new EquipManageList.EquipTypeButton() { type = type, gameObject = button });
				}
			});
			Build("EquipSelectionList", canvas, new[] { typeof(EquipSelectionList) }, g => g.GetComponent<EquipSelectionList>().noEquipPanel.AddComponent<Text>(), null, false);
			Build("EquipStoreList", canvas, new[] { typeof(EquipStoreList) });
			// The three gap toggles share a ToggleGroup, and none is turned on here.
			Build("HeroBattleList", canvas, new[] { typeof(HeroBattleList) }, g => {
				ToggleGroup group = g.AddComponent<ToggleGroup>();
				foreach (Toggle toggle in g.GetComponent<HeroBattleList>().gapToggles) toggle.group = group;
			}, new Dictionary<string, int>() { { "gapToggles", 3 } });
			// Each of the two tabs also gets a Text child.
			Build("HeroList", canvas, new[] { typeof(HeroList) }, g => {
				ToggleGroup group = g.AddComponent<ToggleGroup>();
				foreach (UITab tab in g.GetComponent<HeroList>().tabs) { tab.group = group; Build("Text", tab.transform, new[] { typeof(Text) }); }
				g.GetComponent<HeroList>().tabs[0].isOn = true;
			}, new Dictionary<string, int>() { { "tabs", 2 } });
			Build("QuestList", canvas, new[] { typeof(QuestList) }, g => {
				ToggleGroup group = g.AddComponent<ToggleGroup>();
				foreach (UITab tab in g.GetComponent<QuestList>().tabs) tab.group = group;
				g.GetComponent<QuestList>().tabs[0].isOn = true;
				// The day and week lists each get a ScrollRect whose content is an empty
				// RectTransform child, which is the same thing Child does for a ScrollRect field.
				foreach (Type list in new[] { typeof(QuestDayList), typeof(QuestWeekList) })
					Build(list.Name, g.transform, new[] { typeof(ScrollRect), list }, l => l.GetComponent<ScrollRect>().content = (RectTransform)Build("content", l.transform, new[] { typeof(RectTransform) }).transform);
			}, new Dictionary<string, int>() { { "tabs", 2 } });
			// The player panel is moved under its dim object, keeping its local transform.
			Build("PvpRankList", canvas, new[] { typeof(PvpRankList) }, g => {
				PvpRankList list = g.GetComponent<PvpRankList>();
				list.playerPanel.transform.SetParent(list.playerPanelDim.transform, false);
			}, null, false);
			Build("PvpRewardList", canvas, new[] { typeof(PvpRewardList) }, null, null, false);
			Build("WorldBossDetailPanel", canvas, new[] { typeof(WorldBossDetailPanel) }, g => g.GetComponent<WorldBossDetailPanel>().resultPanel.gameObject.SetActive(false), null, false);
			Build("WorldBossRankList", canvas, new[] { typeof(WorldBossRankList) }, null, null, false);
			Build("FadeInOutPanel", canvas, new[] { typeof(Image), typeof(FadeInOutPanel) });
		});
		// Each prefab is built once now and registered under its resource path. WorldBossListItem
		// is the only one of these seven left inactive.
		Prefab("Prefabs/UI/MFMsgBox", typeof(MFMsgBox));
		Prefab("Prefabs/UI/Dim", typeof(Dim));
		Prefab("Prefabs/LoadingPanel", typeof(LoadingPanel));
		Prefab("Prefabs/UI/EquipCard", typeof(EquipCard));
		Prefab("Prefabs/UI/QuestListItem", typeof(QuestListItem));
		Prefab("Prefabs/UI/RecommenderInputPanel", typeof(RecommenderInputPanel));
		Prefab("Prefabs/UI/WorldBossListItem", typeof(WorldBossListItem), false);
		// The pooled types are built once as templates and registered with PoolingSystem under
		// their type name, which is the key CreatureSprite.Create and CreatureUI.Create ask the
		// pool for. All nine share one listCounts. A key adds children only to a type that has a
		// List field of that name holding an engine type.
		foreach (Type type in new[] { typeof(CreatureSprite), typeof(CreatureUI), typeof(DamageText), typeof(DungeonMapItem), typeof(EquipListItem), typeof(HeroListItem), typeof(PvpRankItem), typeof(PvpRewardItem), typeof(WorldBossRankItem) })
			Build(type.Name, null, new[] { type }, g => {
				// A hero row's level-up button repeats while held.
				if (type == typeof(HeroListItem)) Build("LevelUpButton", g.transform, new[] { typeof(Image), typeof(Button) }, b => {
					b.GetComponent<Button>().onClick.AddListener(g.GetComponent<HeroListItem>().TouchedLevelUp);
					b.AddComponent<PressedButton>().button = b.GetComponent<Button>();
				});
				PoolingSystem.Register(type.Name, g);
			}, new Dictionary<string, int>() { { "skillImages", 3 }, { "rewardImages", 3 }, { "rewardText", 3 } });
	}

	/// <summary>
	/// A prefab saved inactive is one whose Create activates it once filled.
	/// </summary>
	static void Prefab(string path, Type component, bool active = true)
	{
		// The object is named after the last path segment, so "Prefabs/UI/Dim" becomes "Dim". A
		// path with no slash has LastIndexOf -1 and keeps its whole text as the name.
		Build(path.Substring(path.LastIndexOf('/') + 1), null, new[] { component }, g => Resources.Register(path, g), null, active);
	}

	/// <summary>
	/// Stands in for a scene file: an object with these components, whose null serialized fields of a
	/// component type get a child object holding that component (strings get "", lists the count given);
	/// init sets what the scene file would (e.g. a label's text), then the object is activated.
	/// </summary>
	public static GameObject Build(string name, Transform parent, Type[] components, Action<GameObject> init = null, Dictionary<string, int> listCounts = null, bool active = true)
	{
		// The object is deactivated first and only given its final active state at the end, after
		// fields are filled and init has run, so it never counts as active while half-built.
		GameObject gameObject = new GameObject(name);
		gameObject.SetActive(false);
		if (parent != null) gameObject.transform.SetParent(parent, false);
		foreach (Type type in components) gameObject.AddComponent(type);
		foreach (Component component in components.Select(t => gameObject.GetComponent(t)))
		{
			// For each requested component, the walk goes from its own type up through its base
			// types and stops at the first type from the engine assembly, so only game-script
			// fields are filled. DeclaredOnly reads each level's fields once.
			for (Type type = component.GetType(); type != null && type.Assembly != typeof(GameObject).Assembly; type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Only public fields or fields marked SerializeField are filled, which are the
					// ones a scene file would set.
					if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
					// A null string becomes empty. A null field of an engine type gets a new child
					// named after the field. A List field is filled only when listCounts names it:
					// { "tabs", 3 } appends children tabs0, tabs1 and tabs2 to the existing list,
					// or to a new one when it was null. Non-null component fields are left alone.
					if (field.FieldType == typeof(string) && field.GetValue(component) == null)
						field.SetValue(component, string.Empty);
					else if (field.GetValue(component) == null && IsEngineType(field.FieldType))
						field.SetValue(component, Child(gameObject, field.Name, field.FieldType));
					else if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>) && IsEngineType(field.FieldType.GetGenericArguments()[0]) && listCounts != null && listCounts.ContainsKey(field.Name))
					{
						IList list = (IList)(field.GetValue(component) ?? Activator.CreateInstance(field.FieldType));
						for (int i = 0; i < listCounts[field.Name]; i++) list.Add(Child(gameObject, field.Name + i, field.FieldType.GetGenericArguments()[0]));
						field.SetValue(component, list);
					}
				}
			}
		}
		if (init != null) init(gameObject);
		gameObject.SetActive(active);
		return gameObject;
	}

	/// <summary>
	/// True for GameObject and every Component subclass, game scripts included. These are the field
	/// types that Build turns into child objects.
	/// </summary>
	static bool IsEngineType(Type type)
	{
		return type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
	}

	/// <summary>
	/// A child holding that component, its own fields filled the same way; a ScrollRect gets its content, and
	/// a button or toggle its image.
	/// </summary>
	static object Child(GameObject parent, string name, Type type)
	{
		// A GameObject or Transform field needs nothing beyond the child's own transform, so it
		// gets no components. A Selectable gets Image added before itself, and any other type gets
		// just itself. Because the child goes through Build, its own fields are filled
		// recursively.
		Type[] components = type == typeof(GameObject) || type == typeof(Transform) ? new Type[0] : typeof(Selectable).IsAssignableFrom(type) ? new[] { typeof(Image), type } : new[] { type };
		GameObject child = Build(name, parent.transform, components,
			g => { if (g.GetComponent<ScrollRect>() is ScrollRect scroll) scroll.content = (RectTransform)Build("content", g.transform, new[] { typeof(RectTransform) }).transform; });
		// For a Transform field, GetComponent returns the child's transform.
		if (type == typeof(GameObject)) return child;
		return child.GetComponent(type);
	}

	/// <summary>
	/// One frame, after the requests in flight have answered (network time is not game time).
	/// </summary>
	public static void RunFrame()
	{
		// Every host command that changes state (tap, set, key, wait) ends in this call, so its
		// effects are processed before any output is read.
		Engine.WaitForNetwork(10000);
		Engine.Step();
	}

	public static void RunSeconds(float seconds)
	{
		// Normally the loop runs until Time.time passes the end. With timeScale 0, game time
		// stands still, so frames are counted instead: 1 second with a step of 0.02 would give 50
		// frames. A quit request stops the loop early, and timeScale is checked again before every
		// frame.
		float end = Time.time + seconds;
		int frames = 0;
		while ((Time.timeScale == 0 ? frames < seconds / Engine.step : Time.time < end) && !Application.quitRequested)
		{
			RunFrame();
			frames++;
		}
	}

	/// <summary>
	/// Runs frames until the condition holds; false after the given game seconds.
	/// </summary>
	public static bool RunUntil(Func<bool> condition, float maxSeconds = 60)
	{
		// The condition is checked before each of maxSeconds / Engine.step frames. With a step of
		// 0.02, 60 seconds would allow 3000 frames. The final check after the loop catches a
		// condition made true by the last frame.
		for (int i = 0; i < maxSeconds / Engine.step; i++)
		{
			if (condition()) return true;
			RunFrame();
		}
		return condition();
	}

	/// <summary>
	/// The front-most (newest) active component of that type name, else an inactive one (a panel that a
	/// button elsewhere opens); "Type.N" is the N-th active one in creation order.
	/// </summary>
	public static Component Find(string typeName)
	{
		Type type = FindType(typeName);
		if (type == null) return null;
		UnityEngine.Object[] found = UnityEngine.Object.FindObjectsOfType(type);
		// Only the text before the dot names the type. "HeroListItem.2" is the third active one by
		// instance ID, and an index past the end gives null. A name without a dot takes the
		// highest instance ID, and inactive objects are searched only when no active one exists.
		if (typeName.Contains('.')) return found.Cast<Component>().OrderBy(c => c.GetInstanceID()).ElementAtOrDefault(int.Parse(typeName.Split('.')[1]));
		if (found.Length == 0) found = Resources.FindObjectsOfTypeAll(type);
		return found.Cast<Component>().OrderBy(c => c.GetInstanceID()).LastOrDefault();
	}

	static Type FindType(string name)
	{
		// The search covers the engine's assembly and every assembly that references UnityEngine.
		// It returns the first non-generic-definition Component type whose short name matches.
		// Namespaces are ignored, so two scripts with the same class name resolve to whichever is
		// enumerated first.
		return AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine") || a == typeof(Component).Assembly)
			.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == name.Split('.')[0] && typeof(Component).IsAssignableFrom(t) && !t.IsGenericTypeDefinition);
	}

	/// <summary>
	/// One typed line, as a player does it; returns what it prints.
	/// </summary>
	public static string Execute(string line)
	{
		// Splitting drops empty entries, so extra spaces do no harm, and a blank line prints
		// nothing.
		string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return string.Empty;
		switch (words[0])
		{
			case "tap": return Tap(words[1], words[2], words.Skip(3).ToArray());
			// The value is every word after the member name joined by single spaces, so it may
			// contain spaces.
			case "set": return Set(words[1], words[2], string.Join(" ", words.Skip(3)));
			case "key":
				Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
				RunFrame();
				return string.Empty;
			case "wait":
				// The duration is parsed with the invariant culture, so "wait 2.5" uses a dot as
				// the decimal separator whatever the locale.
				RunSeconds(float.Parse(words[1], CultureInfo.InvariantCulture));
				return string.Empty;
			case "show": return Show();
			default: return "unknown command: " + words[0];
		}
	}

	static string Tap(string typeName, string methodName, string[] args)
	{
		Type type = FindType(typeName);
		// The method chosen is the first one GetMethods returns with that name whose required
		// parameters number no more than the given words. Transform and delegate parameters are
		// not counted, because Tap supplies those itself.
		MethodInfo method = type?.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
			.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Count(p => !p.IsOptional && p.ParameterType != typeof(Transform) && !typeof(Delegate).IsAssignableFrom(p.ParameterType)) <= args.Length);
		if (method == null) return "no method " + typeName + "." + methodName;
		// A static method runs without any object. An instance method runs on what Find returns,
		// so "Type.N" picks which instance.
		Component target = method.IsStatic ? null : Find(typeName);
		if (!method.IsStatic && target == null) return "no active " + typeName;
		ParameterInfo[] parameters = method.GetParameters();
		object[] values = new object[parameters.Length];
		int next = 0;
		// Words are used left to right, and only by parameters that take them. An Action gets
		// ActionRan, so the callback leaves a log line; other delegates get null. A Transform gets
		// the target's transform unless the next word is obj:Name. Parameters with no words left
		// take their default.
		for (int i = 0; i < parameters.Length; i++)
		{
			Type p = parameters[i].ParameterType;
			if (p == typeof(Action))
				values[i] = (Action)ActionRan;
			else if (typeof(Delegate).IsAssignableFrom(p))
				values[i] = null;
			else if (p == typeof(Transform) && (next >= args.Length || !args[next].StartsWith("obj:")))
				values[i] = target.transform;
			else if (next < args.Length)
				values[i] = Convert(args[next++], p);
			else
				values[i] = parameters[i].DefaultValue;
		}
		object result;
		try
		{
			result = method.Invoke(target, values);
		}
		catch (TargetInvocationException e)
		{
			// An exception from the called method arrives wrapped; its inner message becomes the
			// command's output instead of ending the session.
			result = "[Exception] " + e.InnerException.Message;
		}
		// The frame runs even after an exception, and a non-null return value is printed through
		// ToString.
		RunFrame();
		return result == null ? string.Empty : result.ToString();
	}

	static void ActionRan()
	{
		Debug.Log("(action ran)");
	}

	/// <summary>
	/// memberName may index a list: "tabs.1".
	/// </summary>
	static string Set(string typeName, string memberName, string value)
	{
		Component target = Find(typeName);
		if (target == null) return "no active " + typeName;
		string[] names = memberName.Split('.');
		// Without binding flags, GetProperty and GetField find only public members, and a property
		// wins over a field of the same name. With "tabs.1", item 1 of the list becomes the
		// member.
		PropertyInfo property = target.GetType().GetProperty(names[0]);
		FieldInfo field = target.GetType().GetField(names[0]);
		object member = property != null ? property.GetValue(target) : field.GetValue(target);
		if (names.Length > 1) member = ((IList)member)[int.Parse(names[1])];
		// An InputField or Toggle is changed through its text or isOn rather than being replaced.
		// Any other value is converted and assigned to the named member itself.
		if (member is InputField input) input.text = value;
		else if (member is Toggle toggle) toggle.isOn = bool.Parse(value);
		else if (property != null) property.SetValue(target, Convert(value, property.PropertyType));
		else field.SetValue(target, Convert(value, field.FieldType));
		RunFrame();
		return string.Empty;
	}

	/// <summary>
	/// Numbers, text, true/false, enum names, obj:Name for the transform of the active object of that name,
	/// hero:N, enemy:N (the N-th monster on the battle field), stage:N, boss:N (the N-th world boss), and dungeon:N (stage N as a dungeon of
	/// grade 1: this commit's dungeon list does not build its stages yet).
	/// </summary>
	static object Convert(string arg, Type type)
	{
		int index;
		// The number after the first colon is parsed once for every prefix, so "hero:2" is the
		// third entry in Player.main.heroes. If parsing fails, index stays 0. Text with no colon
		// has IndexOf -1, so the whole text is tried.
		int.TryParse(arg.Substring(arg.IndexOf(':') + 1), out index);
		if (arg.StartsWith("hero:")) return Datas.Player.main.heroes[index];
		if (arg.StartsWith("enemy:")) return SceneSingleton<BattleField>.Instance.rightSideSprites[index].creature;
		if (arg.StartsWith("stage:")) return Datas.Player.main.GetStage(index);
		if (arg.StartsWith("boss:")) return Datas.DataManager.Instance.worldBossInfos[index];
		if (arg.StartsWith("dungeon:"))
		{
			// The type is set to Dungeon on the very object GetStage returned.
			Datas.Stage dungeon = Datas.Player.main.GetStage(index);
			dungeon.stageType = Datas.Stage.StageType.Dungeon;
			return dungeon;
		}
		if (arg.StartsWith("obj:"))
			return UnityEngine.Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>().Last(t => t.name == arg.Substring(4));
		if (type.IsEnum) return Enum.Parse(type, arg);
		if (type == typeof(object) || type == typeof(string)) return arg;
		// Converting with the invariant culture lets "1.5" parse the same in every locale.
		return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Every active Text with its path, open message boxes first.
	/// </summary>
	public static string Show()
	{
		var lines = new List<string>();
		// Each open message box becomes one line with its title, message and OK label. The Cancel
		// label is added only when its object is active.
		foreach (MFMsgBox box in UnityEngine.Object.FindObjectsOfType(typeof(MFMsgBox)))
			lines.Add("[box] " + box.titleText.text + " | " + box.messageText.text + " [" + box.okText.text + "]" + (box.cancelText.gameObject.activeSelf ? " [" + box.cancelText.text + "]" : string.Empty));
		// Every other active Text whose parents include no MFMsgBox is listed with its path, such
		// as "Canvas/Title: " followed by the label text.
		foreach (Text text in UnityEngine.Object.FindObjectsOfType(typeof(Text)))
			if (text.GetComponentInParent<MFMsgBox>() == null)
				lines.Add(PathOf(text.transform) + ": " + text.text);
		return string.Join("\n", lines);
	}

	static string PathOf(Transform transform)
	{
		// The path is built by recursing up to the root and joining the names with "/".
		return transform.parent == null ? transform.name : PathOf(transform.parent) + "/" + transform.name;
	}
}
