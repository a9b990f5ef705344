using UnityEngine;
using UnityEngine.UI;

// Counts the monsters the player has killed and shows the count.
public class DiamondPick : MonoBehaviour
{
    public int currentDia;
    public Text diamondText;
}
