/*
 * Builds the world map popup, one row per mine, and a separate prestige confirmation popup. Awake
 * wires each row's buttons once: unlock and enter call the controller with the row's index, and
 * prestige opens the confirmation popup, which stores that index for the single confirm button.
 * OpenWorldMap redraws every row from controller.Data each time it opens. Prices and multipliers
 * come from model, keyed by casting the row index to Mineral.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class WorldMap : MonoBehaviour
{
    [SerializeField] private Model model;
    [SerializeField] private Graphic graphic;
    [SerializeField] private Controller controller;
    [SerializeField] private GameObject prestigePopup;
    [SerializeField] private Text prestigeMine;
    [SerializeField] private Text prestigePrice;
    [SerializeField] private Text prestigeBonus;
    [SerializeField] private Text prestigeMultiplier;
    [SerializeField] private Button prestigeButton;
    [SerializeField] private MineItem[] mineItems;

    /// <summary>
    /// This is the row chosen by the last PrestigePopupDisplay call, and Prestige reads it. The
    /// confirmation popup must therefore be shown first, or Prestige resets mine 0.
    /// </summary>
    private int prestigeIndex;

    [Serializable]
    public struct MineItem
    {
        public Text mineName;
        public Text state;
        public Text price;
        public Button unlockButton;
        public Button enterButton;
        public Button prestigeButton;
    }

    private void Awake()
    {
        for (int i = 0; i < mineItems.Length; i++)
        {
            // Passing the index through a method gives each lambda its own copy. Capturing the
            // loop variable i directly would leave every button holding the value i has after the
            // loop ends.
            AddListener(i);
        }
        prestigeButton.onClick.AddListener(Prestige);
    }

    void AddListener(int index)
    {
        mineItems[index].unlockButton.onClick.AddListener(() => controller.UnlockMine(index));
        mineItems[index].enterButton.onClick.AddListener(() => controller.EnterMine(index));
        mineItems[index].prestigeButton.onClick.AddListener(() => PrestigePopupDisplay(index));
    }

    public void OpenWorldMap()
    {
        Database.Data data = controller.Data;
        for (int i = 0; i < mineItems.Length; i++)
        {
            // Mines unlock in order, so the first data.mine.Count rows are open. With Count 2,
            // rows 0 and 1 get Enter and Prestige, row 2 alone gets the Unlock button, and rows 3
            // and on show Locked with a price but no button.
            bool unlocked = i < data.mine.Count;
            // Row i is Mineral value i, so mineItems must follow the enum's order.
            mineItems[i].mineName.text = ((Mineral)i).ToString();
            mineItems[i].unlockButton.gameObject.SetActive(i == data.mine.Count);
            mineItems[i].enterButton.gameObject.SetActive(unlocked);
            mineItems[i].prestigeButton.gameObject.SetActive(unlocked);
            if (unlocked)
            {
                mineItems[i].state.text = (i == data.targetMine ? "Here x" : "x") + model.GetMineMultiplier((Mineral)i, data.mine[i].resetCount);
                // This is the price of the next prestige, one reset past the current count, while
                // the state text above uses the current count.
                mineItems[i].price.text = "Prestige " + Utilities.ConvertCash(model.GetPrestigePrice((Mineral)i, data.mine[i].resetCount + 1));
            }
            else
            {
                mineItems[i].state.text = "Locked";
                mineItems[i].price.text = "Unlock " + Utilities.ConvertCash(model.GetMineUnlockPrice((Mineral)i));
            }
        }
        graphic.ShowPopup(true, Graphic.Dialog.WorldMap);
        Sound.instance.Play("Popup");
    }

    public void CloseWorldMap()
    {
        graphic.ShowPopup(false, Graphic.Dialog.WorldMap);
    }

    public void PrestigePopupDisplay(int index)
    {
        prestigeIndex = index;
        Mineral mineral = (Mineral)index;
        int reset = controller.Data.mine[index].resetCount;
        prestigeMine.text = mineral.ToString();
        prestigePrice.text = Utilities.ConvertCash(model.GetPrestigePrice(mineral, reset + 1));
        prestigeBonus.text = "+" + model.GetSuperCashBonusOnReset(mineral);
        prestigeMultiplier.text = "x" + model.GetMineMultiplier(mineral, reset) + " > x" + model.GetMineMultiplier(mineral, reset + 1);
        prestigePopup.SetActive(true);
        Sound.instance.Play("Popup");
    }

    public void PrestigePopupClose()
    {
        prestigePopup.SetActive(false);
    }

    public void Prestige()
    {
        controller.ResetMine(prestigeIndex);
    }
}
