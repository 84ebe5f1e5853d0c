using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A text effect: the colour at the bottom of the text's gradient.
/// </summary>
public class Gradient : UIBehaviour
{
	public Color bottomColor;
}
