/*
 * Holds fifteen numeric stats as obscured doubles, plus a dictionary of extra named values, and
 * merges them with the values of another Ability. Three lazily built static maps are keyed by the
 * stat names and give each stat a display name, a point group and a weight. Whether a key is in
 * the display-name map decides whether it counts as a core stat or goes into the extra dictionary.
 * EquipEffect, PassiveEffect and SkinEffect walk the declared properties by reflection, adding or
 * scaling each one. Static display helpers turn a key and value into localized text.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using UnityEngine;
using sp;


namespace Datas
{
    [System.Serializable]
    public class Ability : MFData
    {
        public enum PointType
        {
            None,
            Attack,
            Defence,
            Explore
        }
        /// <summary>
        /// Built on first read and then reused. Its keys decide which names count as core stats:
        /// Add and Multiple send listed keys to the properties and all others to specials, and
        /// GetKeys returns exactly these fifteen.
        /// </summary>
        static Dictionary<string, string> displayNames
        {
            get
            {
                if (_displayNames == null)
                {
                    _displayNames = new Dictionary<string, string>()
                    {
                        { StaticReflection.GetMemberName((Ability x) => x.attack), "공격력" },
                        { StaticReflection.GetMemberName((Ability x) => x.skillAttack), "스킬 피해" },
                        { StaticReflection.GetMemberName((Ability x) => x.hpMax), "체력" },
                        { StaticReflection.GetMemberName((Ability x) => x.equipFind), "고급장비 발견" },
                        { StaticReflection.GetMemberName((Ability x) => x.goldFind), "골드 획득량" },
                        { StaticReflection.GetMemberName((Ability x) => x.materialFind), "고급재료 발견" },
                        { StaticReflection.GetMemberName((Ability x) => x.criDmg), "치명타 피해" },
                        { StaticReflection.GetMemberName((Ability x) => x.criRate), "치명타 확률" },
                        { StaticReflection.GetMemberName((Ability x) => x.criHeal), "치명타 회복" },

                        { StaticReflection.GetMemberName((Ability x) => x.phyicsRes), "물리 저항" },
                        { StaticReflection.GetMemberName((Ability x) => x.magicRes), "마법 저항" },
                        { StaticReflection.GetMemberName((Ability x) => x.specialRes), "특수 저항" },

                        { StaticReflection.GetMemberName((Ability x) => x.coolSpd), "쿨타임 속도" },
                        { StaticReflection.GetMemberName((Ability x) => x.attackSpd), "공격 속도" },
                        { StaticReflection.GetMemberName((Ability x) => x.moveSpd), "이동 속도" }
                    };
                }
                return _displayNames;
            }
        }
        /// <summary>
        /// attack, skillAttack, criDmg, criRate, coolSpd and attackSpd are in Attack. hpMax,
        /// criHeal and the three resistances are in Defence. The three find stats and moveSpd are
        /// in Explore.
        /// </summary>
        public static Dictionary<string, PointType> pointTypes
        {
            get
            {
                if (_pointTypes == null)
                {
                    _pointTypes = new Dictionary<string, PointType>()
                    {
                        { StaticReflection.GetMemberName((Ability x) => x.attack), PointType.Attack },
                        { StaticReflection.GetMemberName((Ability x) => x.skillAttack), PointType.Attack },
                        { StaticReflection.GetMemberName((Ability x) => x.hpMax), PointType.Defence },
                        { StaticReflection.GetMemberName((Ability x) => x.equipFind), PointType.Explore },
                        { StaticReflection.GetMemberName((Ability x) => x.goldFind), PointType.Explore },
                        { StaticReflection.GetMemberName((Ability x) => x.materialFind), PointType.Explore },
                        { StaticReflection.GetMemberName((Ability x) => x.criDmg), PointType.Attack },
                        { StaticReflection.GetMemberName((Ability x) => x.criRate), PointType.Attack },
                        { StaticReflection.GetMemberName((Ability x) => x.criHeal), PointType.Defence },

                        { StaticReflection.GetMemberName((Ability x) => x.phyicsRes), PointType.Defence },
                        { StaticReflection.GetMemberName((Ability x) => x.magicRes), PointType.Defence },
                        { StaticReflection.GetMemberName((Ability x) => x.specialRes), PointType.Defence },

                        { StaticReflection.GetMemberName((Ability x) => x.coolSpd), PointType.Attack },
                        { StaticReflection.GetMemberName((Ability x) => x.attackSpd), PointType.Attack },
                        { StaticReflection.GetMemberName((Ability x) => x.moveSpd), PointType.Explore }
                    };
                }
                return _pointTypes;
            }
        }
        /// <summary>
        /// Keys absent from pointTypes, such as special keys, give None rather than throwing.
        /// </summary>
        public static PointType GetPointType(string key)
        {
            PointType type;
            if (pointTypes.TryGetValue(key, out type))
            {
                return type;
            }
            return PointType.None;
        }
        /// <summary>
        /// True when the key is in the requested group or has no group at all, so ungrouped keys
        /// pass any group filter: goldFind with Attack is false, but an unknown key with Attack is
        /// true.
        /// </summary>
        public static bool IsPointTypeOrNull(string key, Ability.PointType type)
        {
            PointType typeByKey = GetPointType(key);
            return typeByKey == type || typeByKey == PointType.None;
        }

        public enum WeightType
        {
            Heavy,
            Middle,
            Light
        }
        /// <summary>
        /// Light covers attack, coolSpd, attackSpd and moveSpd. Heavy covers hpMax and the three
        /// resistances. The other seven stats are Middle.
        /// </summary>
        public static Dictionary<string, WeightType> armWeightTypes
        {
            get
            {
                if (_armWeightType == null)
                {
                    _armWeightType = new Dictionary<string, WeightType>()
                    {
                        { StaticReflection.GetMemberName((Ability x) => x.attack), WeightType.Light },
                        { StaticReflection.GetMemberName((Ability x) => x.skillAttack), WeightType.Middle },
                        { StaticReflection.GetMemberName((Ability x) => x.hpMax), WeightType.Heavy },
                        { StaticReflection.GetMemberName((Ability x) => x.equipFind), WeightType.Middle },
                        { StaticReflection.GetMemberName((Ability x) => x.goldFind), WeightType.Middle },
                        { StaticReflection.GetMemberName((Ability x) => x.materialFind), WeightType.Middle },
                        { StaticReflection.GetMemberName((Ability x) => x.criDmg), WeightType.Middle },
                        { StaticReflection.GetMemberName((Ability x) => x.criRate), WeightType.Middle },
                        { StaticReflection.GetMemberName((Ability x) => x.criHeal), WeightType.Middle },

                        { StaticReflection.GetMemberName((Ability x) => x.phyicsRes), WeightType.Heavy },
                        { StaticReflection.GetMemberName((Ability x) => x.magicRes), WeightType.Heavy },
                        { StaticReflection.GetMemberName((Ability x) => x.specialRes), WeightType.Heavy },

                        { StaticReflection.GetMemberName((Ability x) => x.coolSpd), WeightType.Light },
                        { StaticReflection.GetMemberName((Ability x) => x.attackSpd), WeightType.Light },
                        { StaticReflection.GetMemberName((Ability x) => x.moveSpd), WeightType.Light }
                    };
                }
                return _armWeightType;
            }
        }
        /// <summary>
        /// Unlisted keys fall back to Middle, since this enum has no none value.
        /// </summary>
        public static WeightType GetArmWeightType(string key)
        {
            WeightType type;
            if (armWeightTypes.TryGetValue(key, out type))
            {
                return type;
            }
            return WeightType.Middle;
        }

        public ObscuredDouble attack { get; set; }
        public ObscuredDouble skillAttack { get; set; }
        public ObscuredDouble hpMax { get; set; }
        public ObscuredDouble equipFind { get; set; }
        public ObscuredDouble goldFind { get; set; }
        public ObscuredDouble materialFind { get; set; }
        public ObscuredDouble criDmg { get; set; }
        public ObscuredDouble criRate { get; set; }
        public ObscuredDouble criHeal { get; set; }
        public ObscuredDouble phyicsRes { get; set; }
        public ObscuredDouble magicRes { get; set; }
        public ObscuredDouble specialRes { get; set; }
        public ObscuredDouble coolSpd { get; set; }
        public ObscuredDouble attackSpd { get; set; }
        public ObscuredDouble moveSpd { get; set; }

        /// <summary>
        /// Holds values for keys outside the fifteen stats; Add, Multiple, AddSpecials and
        /// MultipleSpecials create missing entries at 0.
        /// </summary>
        public Dictionary<string, ObscuredDouble> specials = new Dictionary<string, ObscuredDouble>();

        /// <summary>
        /// Copies each stat, then rebuilds specials through Add, so the copy gets its own
        /// dictionary instead of sharing this one.
        /// </summary>
        public Ability Copy()
        {
            Ability ret = new Ability();

            ret.attack = attack;
            ret.skillAttack = skillAttack;
            ret.hpMax = hpMax;
            ret.equipFind = equipFind;
            ret.goldFind = goldFind;
            ret.materialFind = materialFind;
            ret.criDmg = criDmg;
            ret.criRate = criRate;
            ret.criHeal = criHeal;

            ret.phyicsRes = phyicsRes;
            ret.magicRes = magicRes;
            ret.specialRes = specialRes;

            ret.coolSpd = coolSpd;
            ret.attackSpd = attackSpd;
            ret.moveSpd = moveSpd;

            foreach (var pair in specials)
                ret.Add(pair.Key, pair.Value);

            return ret;
        }

        /// <summary>
        /// Applies half of the attack speed's distance from 1: attackSpd 1.4 gives 1 + 0.4 × 0.5 =
        /// 1.2, and 1 gives exactly 1. The intermediate result is narrowed to float before it is
        /// returned as a double.
        /// </summary>
        public double GetCastSpeed()
        {
            return 1f + (float)(((double)attackSpd - 1) * 0.5);
        }

        /// <summary>
        /// Maps a scaled resistance onto 0 to 1 with shrinking returns for non-negative input: a
        /// scaled value of 300 gives 0.5, 900 gives 0.75 and 0 gives 0. The magic and special
        /// variants below use the same curve.
        /// </summary>
        public double GetPhyicsResPercent(double multiple)
        {
            double value = (double)phyicsRes * multiple;
            return value / (300.0 + value);
        }

        public double GetMagicResPercent(double multiple)
        {
            double value = (double)magicRes * multiple;
            return value / (300.0 + value);
        }

        public double GetSpecialResPercent(double multiple)
        {
            double value = (double)specialRes * multiple;
            return value / (300.0 + value);
        }


        /// <summary>
        /// Core stats are read and written through the string indexer, so the key must be an exact
        /// property name; any other key builds up in specials, starting from 0.
        /// </summary>
        public void Add(string key, double value)
        {
            if (displayNames.ContainsKey(key))
                this[key] = (ObscuredDouble)((ObscuredDouble)this[key] + value);
            else
            {
                if (!specials.ContainsKey(key))
                    specials[key] = 0;
                specials[key] = specials[key] + value;
            }
        }
        /// <summary>
        /// Scales by value directly, not by 1 + value. A special key that is not yet present is
        /// created at 0 and so stays 0 after scaling.
        /// </summary>
        public void Multiple(string key, double value)
        {
            if (displayNames.ContainsKey(key))
                this[key] = (ObscuredDouble)((ObscuredDouble)this[key] * value);
            else
            {
                if (!specials.ContainsKey(key))
                    specials[key] = 0;
                specials[key] = specials[key] * value;
            }
        }
        /// <summary>
        /// Stores this stat plus the same stat of other, using reflection on the given property.
        /// </summary>
        public void Add(System.Reflection.PropertyInfo pi, Ability other)
        {
            ObscuredDouble value = (ObscuredDouble)pi.GetValue(other, null) + (ObscuredDouble)pi.GetValue(this, null);
            pi.SetValue(this, value, null);
        }
        /// <summary>
        /// Treats other's value as a bonus rate: this stat becomes this × (1 + other), so 0.2
        /// raises 100 to 120 and 0 leaves it unchanged.
        /// </summary>
        public void Multiple(System.Reflection.PropertyInfo pi, Ability other)
        {
            ObscuredDouble value = (1.0 + (ObscuredDouble)pi.GetValue(other, null)) * (ObscuredDouble)pi.GetValue(this, null);
            pi.SetValue(this, value, null);
        }

        /// <summary>
        /// Sums every special from other into this, creating missing keys at 0; keys found only in
        /// this stay untouched.
        /// </summary>
        public void AddSpecials(Ability other)
        {
            foreach (var pair in other.specials)
            {
                if (!specials.ContainsKey(pair.Key))
                    specials[pair.Key] = 0;
                specials[pair.Key] = specials[pair.Key] + pair.Value;
            }
        }

        /// <summary>
        /// Unlike the core stats, specials are multiplied by other's raw value, not by 1 + value.
        /// Keys missing here start at 0 and so end at 0.
        /// </summary>
        public void MultipleSpecials(Ability other)
        {
            foreach (var pair in other.specials)
            {
                if (!specials.ContainsKey(pair.Key))
                    specials[pair.Key] = 0;
                specials[pair.Key] = specials[pair.Key] * pair.Value;
            }
        }

        /// <summary>
        /// Visits only public instance properties declared on Ability. The ObscuredDouble type
        /// check also skips the object-typed indexer, which could not be read without an index.
        /// attack, skillAttack and hpMax are scaled by 1 + other's value, every other stat has
        /// other's value added, and specials are summed.
        /// </summary>
        public void EquipEffect(Ability other)
        {
            Type thisType = typeof(Ability);
            var properties = thisType.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly);

            foreach (var pi in properties)
            {
                if (pi.PropertyType == typeof(ObscuredDouble))
                {
                    // The case-blind EndsWith also matches skillAttack.
                    if (pi.Name.EndsWith("attack", StringComparison.OrdinalIgnoreCase) || pi.Name.EndsWith("hpMax"))
                        Multiple(pi, other);
                    else
                        Add(pi, other);
                }
            }

            AddSpecials(other);
        }
        /// <summary>
        /// criRate and criHeal are added. All other stats are scaled by 1 + other's value, and
        /// specials are multiplied by other's raw values.
        /// </summary>
        public void PassiveEffect(Ability other)
        {
            Type thisType = typeof(Ability);
            var properties = thisType.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly);

            foreach (var pi in properties)
            {
                if (pi.PropertyType == typeof(ObscuredDouble))
                {
                    if (pi.Name.EndsWith("criRate") || pi.Name.EndsWith("criHeal"))
                        Add(pi, other);
                    else
                        Multiple(pi, other);
                }
            }

            MultipleSpecials(other);
        }
        /// <summary>
        /// Scales every stat by 1 + other's value and multiplies specials by other's raw values;
        /// nothing is added.
        /// </summary>
        public void SkinEffect(Ability other)
        {
            Type thisType = typeof(Ability);
            var properties = thisType.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly);

            foreach (var pi in properties)
            {
                if (pi.PropertyType == typeof(ObscuredDouble))
                {
                    Multiple(pi, other);
                }
            }

            MultipleSpecials(other);
        }
        /// <summary>
        /// Sets every stat to 0 through the same reflected property set the effect methods use,
        /// then empties specials, so the object can start a new round of merging.
        /// </summary>
        public void Clear()
        {
            Type thisType = typeof(Ability);
            var properties = thisType.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly);

            foreach (var pi in properties)
            {
                if (pi.PropertyType == typeof(ObscuredDouble))
                {
                    pi.SetValue(this, (ObscuredDouble)0, null);
                }
            }

            specials.Clear();
        }

        /// <summary>
        /// Known stat keys go through Localization.Format with no arguments. The three autoDisEquip
        /// keys fill one shared template with the grade title for grades 2 to 4. Any other key
        /// gives the literal unknown.
        /// </summary>
        public static string GetDisplayName(string name)
        {
            if (displayNames.ContainsKey(name))
                return Localization.Format(displayNames[name], new object[0]);
            else if (name == "autoDisEquip2")
                return Localization.Format("{0}장비분해술", new object[] { EquipBase.GetGradeTitle(2) });
            else if (name == "autoDisEquip3")
                return Localization.Format("{0}장비분해술", new object[] { EquipBase.GetGradeTitle(3) });
            else if (name == "autoDisEquip4")
                return Localization.Format("{0}장비분해술", new object[] { EquipBase.GetGradeTitle(4) });

            return "unknown";
        }
        /// <summary>
        /// Lets callers name a stat with a lambda such as x =&gt; x.goldFind instead of a string;
        /// StaticReflection.GetMemberName resolves it.
        /// </summary>
        public static string GetDisplayName(Expression<Func<Ability, object>> expression)
        {
            return GetDisplayName(StaticReflection.GetMemberName(expression));
        }
        /// <summary>
        /// Checks run in order and the first match wins, so isSkin overrides every name rule. Skin
        /// values print as a one-decimal percent after x, for example 0.25 as 25.0%. Resistances,
        /// and attack or hpMax for heroes, go to CurrencyConverter. criRate and criHeal print
        /// one-decimal percents, with + only when not hero. A hero's attackSpd prints as a plain
        /// number. autoDisEquip keys print nothing. Everything else prints as + and a whole
        /// percent, so 0.15 gives +15%. The attack test here is case-sensitive, so skillAttack does
        /// not match it.
        /// </summary>
        public static string GetDisplayValue(string name, double value, bool isHero, bool isSkin = false)
        {
            if (isSkin)
                return Localization.Format("x{0}", new object[] { value.ToString("0.0%") });
            else if (name.EndsWith("Res") || (isHero && (name.EndsWith("attack") || name.EndsWith("hpMax"))))
                return CurrencyConverter.ToExtensionCurrencyString(value);
            else if (name.EndsWith("criRate") || name.EndsWith("criHeal"))
                return (isHero ? string.Empty : "+") + value.ToString("0.0%");
            else if (name.EndsWith("attackSpd") && isHero)
                return value.ToString("0.0");
            else if (name.StartsWith("autoDisEquip"))
                return string.Empty;
            else
                return "+" + value.ToString("0%");
        }
        /// <summary>
        /// Joins the display name and display value with one space; for an autoDisEquip key the
        /// value part is empty, so the text ends in a trailing space.
        /// </summary>
        public static string GetDisplayText(string name, double value, bool isHero, bool isSkin = false)
        {
            return GetDisplayName(name) + " " + GetDisplayValue(name, value, isHero, isSkin);
        }
        public static string GetDisplayText(Expression<Func<Ability, object>> expression, double value, bool isHero, bool isSkin = false)
        {
            return GetDisplayText(StaticReflection.GetMemberName(expression), value, isHero, isSkin);
        }

        /// <summary>
        /// Returns a new list of the fifteen stat keys minus any in withoutKeys; keys not present
        /// are ignored, and the shared map stays unchanged.
        /// </summary>
        public static List<string> GetKeys(List<string> withoutKeys)
        {
            List<string> chkKeys = new List<string>(displayNames.Keys);
            foreach (var key in withoutKeys)
                chkKeys.Remove(key);
            return chkKeys;
        }

        /// <summary>
        /// Each of these three fields stays null until its property is first read.
        /// </summary>
        static Dictionary<string, string> _displayNames;
        static Dictionary<string, WeightType> _armWeightType;
        static Dictionary<string, PointType> _pointTypes;

        /// <summary>
        /// Looks up the runtime type by exact, case-sensitive property name. An unknown name or a
        /// value of the wrong type is caught and logged, and the getter then returns null, so
        /// callers that cast the result must pass a real stat name.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {                
                try
                {
                    Type myType = this.GetType();

                    System.Reflection.PropertyInfo myPropInfo = myType.GetProperty(propertyName);
                    return myPropInfo.GetValue(this, null);
                }
                catch
                {                    
                    Debug.LogError("Ability Name Error With " + propertyName);
                }
                return null;
            }
            set
            {
                try
                {
                    this.GetType().GetProperty(propertyName).SetValue(this, value, null);
                }
                catch
                {
                    Debug.LogError("Ability Name Error With " + propertyName);
                }
            }
        }
    }
}
