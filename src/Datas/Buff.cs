/*
 * Stores one timed effect of a given type, with a current value, a maximum value and the time
 * left.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using sp;
using System;
using UnityEngine;

namespace Datas
{
    [Serializable]
    public class Buff : MFData
    {
        public SkillBase.BuffType type;
        public ObscuredDouble value;
        public ObscuredDouble maxValue;
        public ObscuredFloat remainTime;

        public Buff() { }
        public Buff(SkillBase.BuffType type, double value, double maxValue, float remainTime)
        {
            this.type = type;
            this.value = value;
            this.maxValue = maxValue;
            this.remainTime = remainTime;
        }

        /// <summary>
        /// Returns value as a fraction of maxValue, so 30 of 120 gives 0.25; gives 0 when maxValue
        /// is zero or negative, which avoids dividing by it.
        /// </summary>
        public double GetValueRate()
        {
            if (maxValue <= 0)
                return 0;

            return value / maxValue;
        }
    }
}
