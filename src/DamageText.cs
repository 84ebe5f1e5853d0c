/*
 * Shows a pooled floating number for one hit or heal on a creature. Show takes an object from the
 * pool, parents it under the world canvas front layer and passes the hit to the creature overload
 * of StartAnimation. That overload turns the amount into text, color, speed and scale, then hands
 * them to the string overload, which applies them and fires the animator trigger. Each time the
 * object is enabled, a two-second timer starts and then returns it to the pool.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Datas;

public class DamageText : MonoBehaviour {

	public static Color32 LeftSideCriticalDamageColor = new Color32 (255, 0, 0, 255);
	public static Color32 RightSideCriticalDamageColor = new Color32 (255, 237, 0, 255);
	public static Color32 LeftSideDamageColor = new Color32 (230, 30, 30, 255);
	public static Color32 RightSideDamageColor = new Color32 (255, 195, 0, 255);
	public static Color32 HealColor = new Color32 (52, 168, 83, 255);

	public CanvasGroup canvasGroup;
	public Animator animator;
	public Gradient gradient;
	public Text text;

	/// <summary>
	/// A damage text from the pool, over the world canvas, for one hit on the creature.
	/// </summary>
	public static DamageText Show(Creature creature, double damage, bool isCritical) {
		GameObject textObject = PoolingSystem.Instance.InstantiateAPS("DamageText");
		textObject.transform.SetParent(SceneSingleton<WorldCanvas>.Instance.frontUI, false);
		textObject.SetActive(true);
		DamageText damageText = textObject.GetComponent<DamageText>();
		damageText.StartAnimation(creature, damage, isCritical);
		return damageText;
	}

	/// <summary>
	/// Critical hits keep the full text color at the bottom of the gradient. Normal hits halve each
	/// channel, so (230,30,30) becomes about (115,15,15). The trigger name picks the animator
	/// state.
	/// </summary>
	public void StartAnimation(string textString, Color color, float speed, float scale, bool isCritical) {
		transform.localScale = new Vector3(scale, scale, 1);
		animator.speed = speed;
		text.color = color;
		text.text = textString;
		float k = 0.5f;
		if (isCritical) {
			k = 1;
		}
		gradient.bottomColor = new Color(text.color.r * k, text.color.g * k, text.color.b * k);
		if (isCritical) {
			animator.SetTrigger("Critical");
		} else {
			animator.SetTrigger("Normal");
		}
	}

	public void StartAnimation(Creature creature, double damage, bool isCritical) {
		Color color;
		float speed = 1;
		// Scale grows with the hit's share of max health and is capped at 1.3. A hit of 10% of
		// hpMax gives 1.1, and any hit of 30% or more gives 1.3. Heals use the absolute value, so
		// they grow the same way.
		float scale = 1 + (float)(System.Math.Abs(damage) / creature.creatureBase.hpMax);
		if (scale > 1.3f) {
			scale = 1.3f;
		}
		string text = string.Empty;
		if (isCritical) {
			text = "Critical\n";
		}
		// Negative damage is a heal. It is shown with a plus sign, in the heal green, at a slower
		// animator speed of 0.7.
		if (damage < 0) {
			speed = 0.7f;
			text += "+" + CurrencyConverter.ToExtensionCurrencyString(-damage);
			color = HealColor;
		} else {
			speed = 1f;
			text += CurrencyConverter.ToExtensionCurrencyString(damage);
			if (isCritical) {
				if (creature.side == Creature.Side.Left) {
					color = LeftSideCriticalDamageColor;
				} else {
					color = RightSideCriticalDamageColor;
				}
			} else {
				if (creature.side == Creature.Side.Left) {
					color = LeftSideDamageColor;
				} else {
					color = RightSideDamageColor;
				}
			}
		}
		StartAnimation(text, color, speed, scale, isCritical);
	}

	private void OnEnable() {
		StartCoroutine(StartDestroyTimer());
	}

	IEnumerator StartDestroyTimer() {
		yield return new WaitForSeconds(2f);
		gameObject.DestroyAPS();
	}

}
