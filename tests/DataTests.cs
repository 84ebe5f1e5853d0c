/*
 * Unit tests of the data classes that need no scene: MFData's field locking, deep copy and hashing
 * through a small Sample subclass, then Ability's arithmetic, effects and display texts, and
 * Buff's value rate.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Datas;
using Xunit;

public class DataTests
{
	[Serializable]
	class Sample : MFData
	{
		public string value = "a";
		public List<int> list = new List<int>() { 1 };
		public override string GenerateKey() { return ComputeHash(Encoding.UTF8.GetBytes(value)); }
	}

	[Fact]
	public void LockVerifyAndVerifyActionCatchAChangedField()
	{
		var data = new Sample();
		// Nothing is locked yet, so verification fails until LockProperties runs.
		Assert.False(data.VerifyProperties());
		data.LockProperties();
		Assert.True(data.VerifyProperties());
		// VerifyAction applies the change and leaves the data verified, so the edit to "b" passes.
		Assert.True(data.VerifyAction(() => data.value = "b"));
		Assert.True(data.VerifyProperties());
		data.value = "cheat";
		// Once value has been changed outside VerifyAction, both the wrapped action and a later
		// check fail.
		Assert.False(data.VerifyAction(() => data.value = "c"));
		Assert.False(data.VerifyProperties());
	}

	[Fact]
	public void DeepCopyCopiesTheGraphAndComputeHashIsUpperHexMd5()
	{
		var data = new Sample();
		var copy = (Sample)data.DeepCopy();
		copy.list.Add(2);
		Assert.Equal(new[] { 1 }, data.list);
		Assert.Equal("a", copy.value);
		// This is the standard MD5 test vector for "abc", in upper-case hex.
		Assert.Equal("900150983CD24FB0D6963F7D28E17F72", data.ComputeHash(Encoding.UTF8.GetBytes("abc")));
	}

	[Fact]
	public void AbilityAddsAndMultipliesNamedAndSpecialKeys()
	{
		var ability = new Ability();
		ability.Add("attack", 10);
		// For a named field, 10 × 1.5 = 15. Keys that are not fields go into specials, and
		// Multiple on a missing key gives 0.
		ability.Multiple("attack", 1.5);
		ability.Add("autoDisEquip2", 2);
		ability.Multiple("newKey", 3);
		Assert.Equal(15.0, (double)ability.attack);
		Assert.Equal(2.0, (double)ability.specials["autoDisEquip2"]);
		Assert.Equal(0.0, (double)ability.specials["newKey"]);
		Assert.Equal(14, Ability.GetKeys(new List<string>() { "attack", "missing" }).Count);
		Assert.Equal(Ability.PointType.Attack, Ability.GetPointType("skillAttack"));
		Assert.True(Ability.IsPointTypeOrNull("autoDisEquip2", Ability.PointType.Defence));
		Assert.Equal(Ability.WeightType.Heavy, Ability.GetArmWeightType("hpMax"));
		Assert.Equal(Ability.WeightType.Middle, Ability.GetArmWeightType("special"));
	}

	[Fact]
	public void EquipPassiveAndSkinEffectsScaleOrAddByTheirRules()
	{
		Ability Base() { var a = new Ability(); a.attack = 100; a.skillAttack = 100; a.criRate = 0.1; a.moveSpd = 1; a.specials["s"] = 2; return a; }
		var other = new Ability { attack = 0.5, skillAttack = 0.5, criRate = 0.2, moveSpd = 0.5 };
		other.specials["s"] = 3;

		// EquipEffect scales attack and skillAttack by 1 + 0.5 (100 → 150), adds criRate (0.1 +
		// 0.2), multiplies moveSpd (1 × 1.5) and adds specials (2 + 3).
		var equip = Base(); equip.EquipEffect(other);
		Assert.Equal(new[] { 150.0, 150.0, 0.1 + 0.2, 1.5, 5.0 }, new double[] { (double)equip.attack, equip.skillAttack, equip.criRate, equip.moveSpd, equip.specials["s"] });
		// PassiveEffect differs in the specials, which it multiplies: 2 × 3 = 6.
		var passive = Base(); passive.PassiveEffect(other);
		Assert.Equal(new[] { 150.0, 0.1 + 0.2, 1.5, 6.0 }, new double[] { (double)passive.attack, passive.criRate, passive.moveSpd, passive.specials["s"] });
		// SkinEffect scales criRate by 1 + 0.2 instead of adding to it: 0.1 × 1.2.
		var skin = Base(); skin.SkinEffect(other);
		Assert.Equal(new[] { 150.0, 0.1 * 1.2, 6.0 }, new double[] { (double)skin.attack, skin.criRate, skin.specials["s"] });
		// Copy gives an Ability that keeps its values, specials included, after the source is
		// cleared.
		var copy = skin.Copy();
		skin.Clear();
		Assert.Equal(0.0, (double)skin.attack);
		Assert.Empty(skin.specials);
		Assert.Equal(150.0, (double)copy.attack);
		Assert.Equal(6.0, (double)copy.specials["s"]);
	}

	[Fact]
	public void DisplayTextsFollowTheirRulesInOrder()
	{
		// With the flag set, 12340 prints as 12.34K. With it clear, 0.25 prints as +25%, and
		// criRate keeps one decimal.
		Assert.Equal("공격력 12.34K", Ability.GetDisplayText("attack", 12340, true));
		Assert.Equal("공격력 +25%", Ability.GetDisplayText(x => x.attack, 0.25, false));
		Assert.Equal("치명타 확률 +10.0%", Ability.GetDisplayText("criRate", 0.1, false));
		Assert.Equal("공격 속도 1.5", Ability.GetDisplayText("attackSpd", 1.5, true));
		Assert.Equal("x15.0%", Ability.GetDisplayValue("hpMax", 0.15, false, true));
		// A special key prints its name and a trailing space with no value, and an unknown key's
		// name is "unknown".
		Assert.Equal("고급장비분해술 ", Ability.GetDisplayText("autoDisEquip2", 1, false));
		Assert.Equal("unknown", Ability.GetDisplayName("other"));
		Assert.Equal(1.2, new Ability { attackSpd = 1.4 }.GetCastSpeed(), 5);
		Assert.Equal(0.5, new Ability { phyicsRes = 150 }.GetPhyicsResPercent(2));
	}

	[Fact]
	public void BuffValueRateGuardsAZeroMaximum()
	{
		// 30 against 120 gives 0.25, and a maximum of 0 gives 0 rather than a division by zero.
		Assert.Equal(0.25, new Buff(SkillBase.BuffType.Attack, 30, 120, 5f).GetValueRate());
		Assert.Equal(0.0, new Buff(SkillBase.BuffType.Attack, 30, 0, 5f).GetValueRate());
	}
}
