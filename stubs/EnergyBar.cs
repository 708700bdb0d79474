// Stand-in for the Energy Bar UI package: a bar that holds its current, minimum and maximum values.
using UnityEngine;

public class EnergyBar : MonoBehaviour
{
    public int valueCurrent, valueMin, valueMax;
}
