/*
 * Shows a "+N" super cash label and plays the bonus animation, stopping any run already going so
 * that repeated gains replay from the start.
 */
using UnityEngine;
using UnityEngine.UI;

public class SCBonus : MonoBehaviour
{
    [SerializeField] private Text superCashLabel;
    [SerializeField] private Animation animations;

    public void Show(int superCash)
    {
        superCashLabel.text = "+" + superCash;

        if (animations.isPlaying)
            animations.Stop();

        animations.Play("Super Cash Bonus");
    }
}
