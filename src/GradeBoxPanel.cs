/*
 * Opens a grade box: rolls three grades from a base grade, picks a random equipment base for each,
 * saves, then reveals the cards one by one. Rolls use the box upgrade's basic and top rates plus a
 * stored fail counter that adds 0.01 to the top rate per miss; the counter is written back only
 * inside the save action. That action also runs the payment callback and adds the items with true;
 * the second callback adds them again with false and starts each card's delayed reveal.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GradeBoxPanel : SceneSingleton<GradeBoxPanel>
{
	public Transform equipCardsTranform;

	List<EquipCard> equipCards = new List<EquipCard>();

	public void Show(int baseGrade, Action PaidAction)
	{
		List<Datas.Equip> newEquips = new List<Datas.Equip>();

		var failCount = Datas.Player.main.gradeBoxFailCounts[baseGrade];
		var upgradeBase = Datas.UpgradeBase.GetBase("StoreGrade" + baseGrade + "Box");

		double upLevelBasicRate = upgradeBase.GetValue(-1.0);
		double upLevelTopRate = upgradeBase.GetCustomValue(-1.0);

		List<int> grades = new List<int>();
		int maxGrade = baseGrade;

		// Example with base 3: a basic success gives 4, then each top-rate success adds one until
		// 6; a top-rate success also resets failCount to 0 for later slots.
		for (int i = 0; i < 3; ++i)
		{
			// 기본 최고 등급설정
			int currentTopGrade = baseGrade;

			// 상승 체크
			if (UnityEngine.Random.value <= upLevelBasicRate)
			{
				// 기본 상승 성공.
				currentTopGrade++;
				while (currentTopGrade < 6)
				{
					float checkValue = (float)upLevelTopRate + (failCount * 0.01f);
					// 나머지 상승 체크
					if (UnityEngine.Random.value <= checkValue)
					{
						currentTopGrade++;
						if (currentTopGrade == 6)
							GameManager.DebugLog("GradeBox Grade:" + currentTopGrade + " randSeed:" + checkValue);
						failCount = 0;
					}
					else
					{
						break;
					}
				}
			}
			if (currentTopGrade > maxGrade)
			{
				maxGrade = currentTopGrade;
			}
			grades.Add(currentTopGrade);
		}

		// If no slot rose, one random slot gets one grade more, so each box has at least one item
		// above the base grade.
		if (maxGrade == baseGrade)
		{
			grades[UnityEngine.Random.Range(0, grades.Count)]++;
		}

		// A box counts as a miss when its best grade is at most base+1, which includes the forced
		// raise above since maxGrade isn't updated by it.
		if (maxGrade <= baseGrade + 1)
			failCount++;

		for (int i = 0; i < 3; i++)
		{
			var types = new List<Datas.EquipBase.Type>();
			// A grade 6 slot has a 35% chance to draw from Skin; every other slot draws from Wpn,
			// Arm or Acc.
			if (grades[i] == 6 && UnityEngine.Random.value < 0.35)
			{
				types = new List<Datas.EquipBase.Type> { Datas.EquipBase.Type.Skin };
			}
			else
			{
				types = new List<Datas.EquipBase.Type> { Datas.EquipBase.Type.Wpn, Datas.EquipBase.Type.Arm, Datas.EquipBase.Type.Acc };
			}
			var equipBase = Datas.EquipBase.GetRandomEquipBase(grades[i], types);

			var equip = new Datas.Equip(equipBase, 0, 0, "GradeBox" + baseGrade, false, Datas.Ability.PointType.None);
			newEquips.Add(equip);
		}

		Datas.DataManager.Instance.SaveWithServerRetry(() =>
		{
			gameObject.SetActive(true);
			Datas.Player.main.gradeBoxFailCounts[baseGrade] = failCount;
			PaidAction();

			for (int i = 0; i < 3; i++)
			{
				Datas.Player.main.AddEquip(newEquips[i], true);
			}
		}, () =>
		{
			// Offsets by slot index: the first card sits top centre, the other two below on the
			// left and right; delays of 0.5, 1.0 and 1.5 seconds stagger them.
			var positions = new Vector2[3] { new Vector2(0f, 0.05f), new Vector2(-0.55f, -1.05f), new Vector2(0.55f, -1.05f) };

			ResourceManager.Instance.PlayUISound("OpenBox");
			for (int i = 0; i < 3; i++)
			{
				Datas.Player.main.AddEquip(newEquips[i], false);
				StartCoroutine(CreateEquipCard(newEquips[i], positions[i], ((i + 1) * 0.5f)));
			}
		});
	}

	void Awake()
	{

	}

	IEnumerator CreateEquipCard(Datas.Equip equip, Vector2 position, float delay)
	{
		yield return new WaitForSeconds(delay);
		ResourceManager.Instance.PlayUISound("ShowEquip");
		equipCards.Add(EquipCard.Create(equip, position, equipCardsTranform));
	}

	public void TouchedCloseButton()
	{
		for (int i = 0; i < equipCards.Count; i++)
		{
			equipCards[i].Hide(true);
		}
		equipCards.Clear();
		gameObject.SetActive(false);
	}
}
