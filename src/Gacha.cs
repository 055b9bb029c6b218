/*
 * Sells and opens manager card chests. BuyBox or OpenBoxEventReward fills the shared managerCards
 * list with rolled or fixed cards. Apply then passes those cards to the manager, fills the result
 * slots, swaps the shop popup for the gacha popup and runs a timed chest animation. Each fill
 * clears the list first, so it holds only the latest chest. CloseGachaPopup reverses the camera
 * and popup changes and returns either to the shop or to the event reward view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class Gacha : MonoBehaviour
{
    [SerializeField]
    private Skill[] skills;

    [SerializeField]
    private int smallBoxPrice;

    [SerializeField]
    private int smallBoxMaxCard;

    [SerializeField]
    private int smallBoxSameCard;

    [SerializeField]
    private int mediumBoxPrice;

    [SerializeField]
    private int mediumBoxMaxCard;

    [SerializeField]
    private int mediumBoxSameCard;

    [SerializeField]
    private FlyCam flyCam;

    [SerializeField]
    private Graphic graphic;

    [SerializeField]
    private Setting setting;

    [SerializeField]
    private PopupShow popupShow;

    [SerializeField]
    private Animation openCard;

    [SerializeField]
    private Animation cameraEffect;

    [SerializeField]
    private Animator chestAnimator;

    [SerializeField]
    private SkeletonAnimator chest;

    [SerializeField]
    private GameObject closeButton;

    [SerializeField]
    private GameObject shineEffect;

    [SerializeField]
    private GameObject eventReward;

    /// <summary>
    /// These cached wait objects are reused by every run of OpenChest.
    /// </summary>
    private readonly WaitForSeconds waitingOneSecond = new WaitForSeconds(1f);
    private readonly WaitForSeconds waitingHalfSecond = new WaitForSeconds(.5f);
    /// <summary>
    /// Holds the cards from the latest chest; each fill method clears it, and Apply and
    /// CardItemDisplay read it.
    /// </summary>
    private readonly List<ManagerCard> managerCards = new List<ManagerCard>();

    /// <summary>
    /// Rolls a small box without any price check or charge.
    /// </summary>
    public void OpenBoxEventReward()
    {
        RandomCard(smallBoxMaxCard, smallBoxSameCard);
        chest.skeleton.SetSkin("Chest_01");
        chest.skeleton.SetToSetupPose();
        Apply();
    }

    [SerializeField]
    private Properties[] properties;

    /// <summary>
    /// Indices 0 and 1 are paid boxes that charge and roll only when the confirmation callback
    /// runs. Indices 2 and 3 give fixed packs with no price check or confirmation, and any other
    /// index does nothing.
    /// </summary>
    public void BuyBox(int index)
    {
        switch (index)
        {
            case 0:
                if (Controller.instance.GetSuperCash < smallBoxPrice)
                {
                    Notify.instance.ShowNotification("Not enough super cash.");
                    Sound.instance.Play("Notification");
                }
                else
                {
                    Confirm.instance.ShowConfirm(() =>
                    {
                        Controller.instance.SetSuperCash(-smallBoxPrice);
                        RandomCard(smallBoxMaxCard, smallBoxSameCard);
                        Tracking.instance.SuperCashUseBuyBox(smallBoxPrice, "boxRandom5Card");
                        chest.skeleton.SetSkin("Chest_01");
                        chest.skeleton.SetToSetupPose();
                        Apply();
                        popupShow.bougthChest = true;
                    }, "Do you want to buy manager chest for <color=#5CEC1FFF>" + smallBoxPrice + "</color> super cash?");
                }
                break;
            case 1:
                if (Controller.instance.GetSuperCash < mediumBoxPrice)
                {
                    Notify.instance.ShowNotification("Not enough super cash.");
                    Sound.instance.Play("Notification");
                }
                else
                {
                    Confirm.instance.ShowConfirm(() =>
                    {
                        Controller.instance.SetSuperCash(-mediumBoxPrice);
                        RandomCard(mediumBoxMaxCard, mediumBoxSameCard);
                        Tracking.instance.SuperCashUseBuyBox(mediumBoxPrice, "boxRandom25Card");
                        chest.skeleton.SetSkin("Chest_02");
                        chest.skeleton.SetToSetupPose();
                        Apply();
                        popupShow.bougthChest = true;
                    }, "Do you want to buy manager chest for <color=#5CEC1FFF>" + mediumBoxPrice + "</color> super cash?");
                }
                break;
            case 2:
                PackCard1();
                chest.skeleton.SetSkin("Chest_02");
                chest.skeleton.SetToSetupPose();
                Apply();
                break;

            case 3:
                PackCard2();
                chest.skeleton.SetSkin("Chest_02");
                chest.skeleton.SetToSetupPose();
                Apply();
                break;
        }
    }

    private void Apply()
    {
        // Cards are added to the manager before CardItemDisplay runs, because the display reads
        // each card's updated level and counts back from the manager.
        for (int i = 0; i < managerCards.Count; i++)
            Manager.instance.AddManagerCard(managerCards[i]);

        CardItemDisplay();
        graphic.ShowPopup(false, Graphic.Dialog.Shop);
        graphic.ShowPopup(true, Graphic.Dialog.Gacha);
        // Switches to a perspective view for the chest animation; CloseGachaPopup sets it back to
        // orthographic.
        Camera.main.orthographic = false;
        StartCoroutine(OpenChest());
    }

    /// <summary>
    /// Steps run half a second apart: zoom in at 0.5 s, chest trigger at 1.0 s, zoom out at 1.5 s
    /// and cards at 2.0 s. The reward sound and close button come at 3.0 s, so the close button
    /// appears only after the whole sequence.
    /// </summary>
    private IEnumerator OpenChest()
    {
        yield return waitingHalfSecond;

        cameraEffect.PlayQueued("Chest Zoom In");

        yield return waitingHalfSecond;

        chestAnimator.SetTrigger("Active");

        yield return waitingHalfSecond;

        cameraEffect.PlayQueued("Chest Zoom Out");

        yield return waitingHalfSecond;

        OpenCard();

        yield return waitingOneSecond;

        Sound.instance.Play("Card Reward");
        closeButton.SetActive(true);
    }

    private void OpenCard()
    {
        shineEffect.SetActive(true);
        Sound.instance.Play("Card Deal");
        openCard.gameObject.SetActive(true);
        openCard.PlayQueued("Open Card");
    }

    /// <summary>
    /// Fills one result slot per rolled card, in order, and hides the slots beyond the list; cards
    /// past the slot count are not shown.
    /// </summary>
    private void CardItemDisplay()
    {
        for (int i = 0; i < properties.Length; i++)
        {
            if (i < managerCards.Count)
            {
                properties[i].cardCount.text = "+" + managerCards[i].addCard;
                ManagerCard card = Manager.instance.Cards.Find(target => target.skill == managerCards[i].skill);
                // The needed count comes from the config entry for the next level, so a card at
                // level 2 uses the entry with level 3.
                int total = Array.Find(setting.superManagerConfig.superManagerCard, target => target.level == card.level + 1).cards;

                properties[i].cardLevel.text = "Level " + card.level;
                // The level-up marker shows when the manager card's addCard exceeds its leftCard
                // and the card is below max level.
                properties[i].levelUp.SetActive((card.addCard > card.leftCard) && card.level < setting.superManagerConfig.maxLevel);

                if (card.level == setting.superManagerConfig.maxLevel)
                {
                    properties[i].cardProcess.text = "Max";
                    properties[i].rect.sizeDelta = new Vector2(100f, 28f);
                }
                else
                {
                    properties[i].cardProcess.text = card.leftCard + "/" + total;

                    // The bar width is the fill percentage: 3 of 20 gives 15, which is raised to
                    // the 28 minimum. A value of 0 gives an empty bar, and any nonzero value lands
                    // between 28 and 100.
                    float result = 100f * ((float)card.leftCard / total);

                    if (result == 0f)
                        properties[i].rect.sizeDelta = new Vector2(0f, 28f);
                    else
                        properties[i].rect.sizeDelta = new Vector2(Mathf.Clamp(result, 28f, 100), 28f);
                }

                properties[i].managerAvatar.sprite = Manager.instance.GetManagerAvatar(managerCards[i].skill);
                properties[i].managerAvatar.SetNativeSize();

                properties[i].gachaItem.SetActive(true);
            }
            else
            {
                properties[i].gachaItem.SetActive(false);
            }
        }
    }

    public void CloseGachaPopup()
    {
        Camera.main.orthographic = true;

        closeButton.SetActive(false);
        shineEffect.SetActive(false);
        chestAnimator.SetTrigger("Deactive");
        openCard.gameObject.SetActive(false);
        graphic.ShowPopup(false, Graphic.Dialog.Gacha);

        // While the event reward view is open, the shop is not restored; dragging is turned off,
        // which also clears FlyCam's press state.
        if (eventReward.activeInHierarchy)
        {
            graphic.PopupIsShow = true;
            flyCam.CanDrag = false;
        }
        else
        {
            graphic.ShowPopup(true, Graphic.Dialog.Shop);
        }
    }

    /// <summary>
    /// Builds at most nine distinct entries. It starts with an optional entry holding same copies
    /// of one random skill. It then makes total minus same single draws, each adding one to a skill
    /// already present or starting a new entry.
    /// </summary>
    private void RandomCard(int total, int same)
    {
        managerCards.Clear();

        if (same > 0)
        {
            Skill skill = skills[UnityEngine.Random.Range(0, skills.Length)];
            ManagerCard managerCard = new ManagerCard();

            managerCard.position = GetPositionBySkill(skill);
            managerCard.addCard = managerCard.leftCard = same;
            managerCard.skill = skill;
            managerCard.level = 0;

            managerCards.Add(managerCard);
        }

        // With total 5 and same 2, three more draws follow; if one of them hits the first skill,
        // that entry grows to 3.
        for (int i = 0; i < total - same; i++)
        {
            Skill skill;
            ManagerCard managerCard;

            while (true)
            {
                skill = skills[UnityEngine.Random.Range(0, skills.Length)];
                managerCard = managerCards.Find(target => target.skill == skill);

                if (managerCard == null)
                {
                    // Once nine distinct skills are present, a draw of a new skill is discarded
                    // and redrawn, so further copies go only to existing entries.
                    if (managerCards.Count == 9) continue;

                    managerCard = new ManagerCard();

                    managerCard.position = GetPositionBySkill(skill);
                    managerCard.addCard = managerCard.leftCard = 1;
                    managerCard.skill = skill;
                    managerCard.level = 0;

                    managerCards.Add(managerCard);
                }
                else
                {
                    managerCard.addCard++;
                    managerCard.leftCard++;
                }

                break;
            }
        }
    }

    /// <summary>
    /// Gives 10 copies each of the first five skills, so skills must hold at least five entries.
    /// </summary>
    private void PackCard1()
    {
        managerCards.Clear();

        for (int i = 0; i < 5; i++)
        {
            ManagerCard managerCard = new ManagerCard();

            managerCard.position = GetPositionBySkill(skills[i]);
            managerCard.addCard = managerCard.leftCard = 10;
            managerCard.skill = skills[i];
            managerCard.level = 0;

            managerCards.Add(managerCard);
        }
    }

    /// <summary>
    /// Gives 10 copies each of every skill from index 5 on, the skills PackCard1 leaves out.
    /// </summary>
    private void PackCard2()
    {
        managerCards.Clear();

        for (int i = 5; i < skills.Length; i++)
        {
            ManagerCard managerCard = new ManagerCard();

            managerCard.position = GetPositionBySkill(skills[i]);
            managerCard.addCard = managerCard.leftCard = 10;
            managerCard.skill = skills[i];
            managerCard.level = 0;

            managerCards.Add(managerCard);
        }
    }

    /// <summary>
    /// Two skill pairs map to the warehouse and the elevator; every other skill falls back to the
    /// mine shaft.
    /// </summary>
    private Position GetPositionBySkill(Skill skill)
    {
        if (skill == Skill.WalkingSpeedAndLoadingSpeed || skill == Skill.InstantCashToWarehousePerSeconds)
            return Position.Warehouse;
        if (skill == Skill.MovementSpeedAndLoadingSpeed || skill == Skill.InstantCashToElevatorPerSeconds)
            return Position.Elevator;

        return Position.MineShaft;
    }

    /// <summary>
    /// Describes one result slot in the gacha popup, set up in the inspector and indexed in step
    /// with managerCards.
    /// </summary>
    [Serializable]
    public struct Properties
    {
        public Text cardCount;
        public Text cardLevel;
        public Text cardProcess;
        public RectTransform rect;
        public Image managerAvatar;
        public GameObject gachaItem;
        public GameObject levelUp;
    }
}
