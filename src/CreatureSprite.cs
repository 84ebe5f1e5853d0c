using UnityEngine;
using Datas;

/// <summary>
/// A creature on the battle field (from the pool), with its CreatureUI on the world canvas. While the
/// stage goes on, a live creature hits the first live creature on the other side once per AttackInterval.
/// </summary>
public class CreatureSprite : MonoBehaviour
{
	public const float AttackInterval = 1f;

	public Creature creature;
	public CreatureUI creatureUI { get; private set; }
	float attackTime;

	public static CreatureSprite Create(Creature creature, Transform parent)
	{
		GameObject spriteObject = PoolingSystem.Instance.InstantiateAPS("CreatureSprite");
		spriteObject.transform.SetParent(parent, false);
		CreatureSprite sprite = spriteObject.GetComponent<CreatureSprite>();
		sprite.creature = creature;
		sprite.creatureUI = CreatureUI.Create(creature);
		sprite.attackTime = 0;
		spriteObject.SetActive(true);
		return sprite;
	}

	void Update()
	{
		BattleField battleField = SceneSingleton<BattleField>.Instance;
		if (!creature.IsLive() || battleField.stageInfo.stage.isEndStage) return;
		attackTime += Time.deltaTime;
		if (attackTime < AttackInterval) return;
		attackTime -= AttackInterval;
		CreatureSprite target = (creature.side == Creature.Side.Left ? battleField.rightSideSprites : battleField.leftSideSprites).Find(sprite => sprite.creature.IsLive());
		if (target != null) target.Hit(creature.side == Creature.Side.Left ? creature.offensivePoint : creature.creatureBase.attack);
	}

	void Hit(double damage)
	{
		creature.hp -= damage;
		DamageText.Show(creature, damage, false);
		if (!creature.IsLive()) Die();
	}

	public void Die()
	{
		creature.Die();
		SceneSingleton<BattleField>.Instance.DiedCreature(this);
	}
}
