using UnityEngine;
using Datas;

/// <summary>
/// A creature on the battle field (from the pool), with its CreatureUI on the world canvas.
/// </summary>
public class CreatureSprite : MonoBehaviour
{
	public Creature creature;
	public CreatureUI creatureUI { get; private set; }

	public static CreatureSprite Create(Creature creature, Transform parent)
	{
		GameObject spriteObject = PoolingSystem.Instance.InstantiateAPS("CreatureSprite");
		spriteObject.transform.SetParent(parent, false);
		CreatureSprite sprite = spriteObject.GetComponent<CreatureSprite>();
		sprite.creature = creature;
		sprite.creatureUI = CreatureUI.Create(creature);
		spriteObject.SetActive(true);
		return sprite;
	}

	public void Die()
	{
		creature.Die();
		SceneSingleton<BattleField>.Instance.DiedCreature(this);
	}
}
