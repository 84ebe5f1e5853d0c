/*
 * Tests the equip, store and hero panels in started games. New builds an equip of level 1 and puts
 * it in the player's list with equips.Add rather than AddEquip, so the tests Reopen a panel,
 * switching it off and on, before reading it. Rows gives each listed equip's code, starred when
 * the equip is not yet open.
 */
using System.Collections.Generic;
using System.Linq;
using Datas;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EquipHeroTests
{
	static Equip New(string code, bool isOpen, long heroId = 0)
	{
		var equip = new Equip(EquipBase.GetBase(code), 1, 0, "Test", isOpen) { equipHeroId = heroId };
		Player.main.equips.Add(equip);
		return equip;
	}

	static List<string> Rows(EquipDynamicList list)
	{
		return list.equipListItems.Select(i => i.equip.code + (i.equip.isOpen ? "" : "*")).ToList();
	}

	static void Reopen(Component panel)
	{
		panel.gameObject.SetActive(false);
		panel.gameObject.SetActive(true);
	}

	[Fact]
	public void ManageListFiltersByTypeCountsAndFollowsEquipChanges()
	{
		Game.StartIntro("equip-phone", "g-equip");
		Game.WaitForWorld();
		New("Wpn_G1", false); New("Wpn_G2", false); New("Wpn_G3", true); New("Arm_G1", true);
		Player.main.petPieces["Pet_G2"] = 3;
		var list = (EquipManageList)Host.Find("EquipManageList");
		Reopen(list);
		// Of the weapons, only the two unopened ones are rows, Wpn_G2 ahead of Wpn_G1, and each
		// type button shows a count or an empty label.
		Assert.Equal(new[] { "Wpn_G2*", "Wpn_G1*" }, Rows(list));
		Assert.Equal(new[] { "2", "", "1", "1", "0", "" }, list.typeButtons.Select(b => b.text.text));
		list.SelectTypeButton(list.typeButtons[5]);
		// Pet_G2 pieces appear as one row under the last button.
		Assert.Equal(new[] { "Pet_G2*" }, Rows(list));
		list.SelectTypeButton(list.typeButtons[4]);
		Assert.Equal("보유한 장신구 장비가 없습니다", list.noEquipPanel.GetComponent<Text>().text);
		var acc = new Equip(EquipBase.GetBase("Acc_G1"), 1, 0, "Test", true);
		Player.main.AddEquip(acc, false);
		// AddEquip updates the open list and its count at once, and RemovedEquipEvent undoes both.
		Assert.Equal(new[] { "Acc_G1", "1" }, Rows(list).Append(list.typeButtons[4].text.text));
		Player.main.equips.Remove(acc);
		Player.RemovedEquipEvent(acc);
		Assert.Equal((0, "0"), (list.equipListItems.Count, list.typeButtons[4].text.text));

		list.SelectTypeButton(list.typeButtons[0]);
		list.equipListItems[0].TouchedItem();
		// Touching an unopened weapon opens it: the first count falls from 2 to 1, the third rises
		// from 1 to 2, and its card shows.
		Assert.Equal(new[] { "1", "", "2" }, list.typeButtons.Take(3).Select(b => b.text.text));
		Assert.Equal("Wpn_G2", ((EquipCard)Host.Find("EquipCard")).equip.code);
	}

	[Fact]
	public void PointsFollowTheUpgradeTablesAndAMonsterCountsNoUnwornEquip()
	{
		Game.StartIntro("point-phone", "g-point");
		Game.WaitForWorld();
		Creature hero = Player.main.heroes[0], monster = new Creature("M002", Creature.Side.Right);
		hero.UpStatAtk(2);
		hero.UpStatVit(3);
		New("Wpn_G1", true, hero.id);
		New("Arm_G1", true);
		// Attack points are 20 + 2 × 5 + 10 × 1.1 = 41 and defence is 300 + 3 × 20 = 360. The
		// unworn armour adds nothing, and the monster has 80.
		Assert.Equal((20 + 2 * 5 + 10 * 1.1, 300 + 3 * 20.0, 80.0), (hero.offensivePoint, hero.defencePoint, monster.defencePoint));
		UpgradeBase atk = UpgradeBase.GetBase("HeroAtkStat");
		// The table value is read when offensivePoint is evaluated, so a gap of 7 gives 20 + 14 +
		// 11 = 45. It is set back to 5 afterwards.
		atk.valueGap = 7;
		double offensive = hero.offensivePoint;
		atk.valueGap = 5;
		Assert.Equal(20 + 2 * 7 + 10 * 1.1, offensive);
	}

	[Fact]
	public void SelectionListsTheWornPieceFirstAndEquipsTheChosenOne()
	{
		Game.StartIntro("equip-phone", "g-equip");
		Game.WaitForWorld();
		Creature hero = Player.main.heroes[0];
		Equip worn = New("Wpn_G1", true, hero.id), better = New("Wpn_G4", true);
		New("Wpn_G5", false); New("Arm_G6", true);
		EquipSelectionList.Show(hero, EquipBase.Type.Wpn);
		var list = EquipSelectionList.equipSelectionList;
		// The worn weapon leads, then the other opened weapons, while the unopened Wpn_G5 and the
		// armour are left out.
		Assert.Equal(new[] { "Wpn_G1", "Wpn_G4" }, Rows(list));
		Assert.Equal("전투 " + CurrencyConverter.ToExtensionCurrencyString(hero.offensivePoint), list.offensiveText.text);
		Assert.False(list.noEquipPanel.activeSelf);
		list.equipListItems[1].TouchedItem();
		// Choosing moves the hero id from the worn piece to the new one and closes the list.
		Assert.Equal((hero.id, 0L), (better.equipHeroId, worn.equipHeroId));
		Assert.Same(better, hero.equipDictionarys[EquipBase.Type.Wpn]);
		Assert.False(list.gameObject.activeSelf);

		EquipSelectionList.Show(hero, EquipBase.Type.Acc);
		Assert.Equal("장착 가능한 장비가 없습니다(장신구)", list.noEquipPanel.GetComponent<Text>().text);
		// Escape, read on the next frame, closes the list.
		Input.PressKey(KeyCode.Escape);
		Host.RunFrame();
		Assert.False(list.gameObject.activeSelf);
	}

	[Fact]
	public void StoreStartsItsRefreshLevelRefreshesForDiamondsAndSellsForGold()
	{
		Game.StartIntro("store-phone", "g-store");
		Game.WaitForWorld();
		// A new player starts with the store refresh upgrade at level 1.
		Assert.Equal(1, Player.main.upgradeLevels["EquipBuyRefresh"]);
		var store = (EquipStoreList)Host.Find("EquipStoreList");
		Assert.Equal(Player.main.equipsInStore, store.equipListItems.Select(i => i.equip));
		Player.main.AddJewel(25, Jewel.Type.Diamond);
		Player.main.AddJewel(5000, Jewel.Type.Gold);
		List<Equip> before = Player.main.equipsInStore.ToList();
		store.refreshButton.TouchedButton();
		Game.Close(true);
		// After the paid refresh 5 diamonds remain, and a new stock is listed that matches
		// equipsInStore.
		Assert.Equal(5, Player.main.GetJewel(Jewel.Type.Diamond));
		Assert.NotSame(before[0], store.equipListItems[0].equip);
		Assert.Equal(Player.main.equipsInStore, store.equipListItems.Select(i => i.equip));

		Equip bought = store.equipListItems[0].equip;
		store.equipListItems[0].TouchedItem();
		// Buying costs 1000 gold per grade, and the store still lists five items.
		Assert.Equal(5000 - 1000 * bought.equipBase.grade, Player.main.gold);
		Assert.Contains(bought, Player.main.equips);
		Assert.Equal(5, store.equipListItems.Count);
	}

	[Fact]
	public void HeroListsShowBattleHeroesGapTogglesAndTheRestTab()
	{
		var sounds = new List<string>();
		Debug.logged += sounds.Add;
		Game.StartIntro("hero-phone", "g-hero");
		Game.WaitForWorld();
		sounds.Clear();
		var battle = (HeroBattleList)Host.Find("HeroBattleList");
		var heroes = (HeroList)Host.Find("HeroList");
		Assert.Equal(("원정\n(3/5)", "휴식\n(1)"), (heroes.tabs[0].GetComponentInChildren<Text>().text, heroes.tabs[1].GetComponentInChildren<Text>().text));

		int gapEvents = 0;
		Player.UpdatedLevelUpGapEvent += gap => gapEvents++;
		Player.main.levelUpGap = 10;
		Reopen(battle);
		// Setting levelUpGap directly and reopening picks the middle toggle without raising the
		// gap event. Switching the third one on sets the gap to 100 and raises the event once.
		Assert.Equal(new[] { false, true, false }, battle.gapToggles.Select(t => t.isOn));
		Assert.Equal(0, gapEvents);
		battle.gapToggles[2].isOn = true;
		Assert.Equal((100, 1), (Player.main.levelUpGap, gapEvents));
		var items = battle.scrollRect.content.GetComponentsInChildren<HeroListItem>();
		Assert.Equal(new[] { "기사 Lv.1", "궁수 Lv.1", "마법사 Lv.1" }, items.Select(i => i.nameText.text));
		var held = items[0].GetComponentInChildren<PressedButton>();
		held.OnDownButton();
		Host.RunSeconds(0.25f);
		held.OnCancelButton();
		Host.RunSeconds(1);
		// Holding a hero's button for 0.25 s levels only that hero, by the gap of 100: 1 → 101.
		Assert.Equal((101, 1), (Player.main.heroes[0].level, Player.main.heroes[1].level));

		int opened = sounds.Count;
		heroes.tabs[1].isOn = true;
		Debug.logged -= sounds.Add;
		// Switching to the rest tab plays exactly the open sound.
		Assert.Equal(new[] { "PlayUISound OpenSubPanel" }, sounds.Skip(opened));
		Player.main.heroes[3].type = Creature.Type.Battle;
		Player.UpdatedHeroPlaceEvent(Player.main.heroes[3]);
		Assert.Equal(4, battle.scrollRect.content.GetComponentsInChildren<HeroListItem>().Length);
		// With the one resting hero moved to battle, the rest tab hides and the expedition tab is
		// on.
		Assert.False(heroes.tabs[1].gameObject.activeSelf);
		Assert.True(heroes.tabs[0].isOn);
	}
}
