/*
 * Shows an upgrade's gain as "+amount" and replays the effect animation. It does nothing unless
 * target exceeds current; e.g. 1500 over 1000 shows "+500".
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeEffect : MonoBehaviour
{
    [SerializeField] private Text bonusLabel;
    [SerializeField] private Animation animations;

    public void Refresh(double target, double current)
    {
        if (target <= current)
            return;

        bonusLabel.text = "+" + Utilities.ConvertCash(target - current);

        if (animations.isPlaying)
            animations.Stop();

        animations.Play("Upgrade Effect");
    }
}
