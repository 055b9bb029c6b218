/*
 * Deactivates the GameObject it sits on when Disable is invoked.
 */
using UnityEngine;

public class DisableSelf : MonoBehaviour
{
    #region Methods

    private void Disable()
    {
        this.gameObject.SetActive(false);
    }
    #endregion
}
