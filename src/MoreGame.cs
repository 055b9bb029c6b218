/*
 * Opens or closes the MoreGame dialog through the shared Graphic component.
 */
using UnityEngine;

public class MoreGame : MonoBehaviour {
    [SerializeField]
    private Graphic graphic;

    private void Start () {
		
	}

    public void MoreGamePopup(bool value) {
        graphic.ShowPopup(value, Graphic.Dialog.MoreGame);
    }
}
