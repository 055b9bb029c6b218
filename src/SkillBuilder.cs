/*
 * Drives the prestige tower: a vertical list of floors, each tied to one skill tree entry, that
 * the player builds one at a time. It tracks two counters in Properties: currentSkill counts
 * upgrades earned through UpgradeSkillTree, which applies each stat or skin right away, and
 * lastSkill counts floors shown as built. Build moves lastSkill up to currentSkill and animates
 * the newest floor. Initialize draws labels and built state from those counters and, when an
 * upgrade is waiting to be built, opens the popup scrolled to the next floor with scrolling locked
 * until the build animation ends. Opening, closing and a scroll view shake are handled by separate
 * coroutines.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SkillBuilder : MonoBehaviour
{
    public static SkillBuilder instance;

    [SerializeField] private float shakeTime;
    [SerializeField] private float shakeAmount;
    [SerializeField] private float contentOffset;
    [SerializeField] private Graphic graphic;
    [SerializeField] private WorldMap worldMap;
    [SerializeField] private Text prestigeLabel;
    [SerializeField] private Button buildButton;
    [SerializeField] private Animation openAnimate;
    [SerializeField] private RectTransform content;
    [SerializeField] private Transform scrollView;
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private GameObject closeButton;
    [SerializeField] private GameObject buildFXNormal;
    [SerializeField] private GameObject buildFXSpecial;
    /// <summary>
    /// Floor i shows skillTree[i], so the two arrays must have the same length.
    /// </summary>
    [SerializeField] private GameObject[] floors;
    [SerializeField] private SkillTree[] skillTree;

    private Animation[] animations;
    private string skillLabel = string.Empty;
    private string animateClip = "Open Prestige Tower";
    private string buildingPreview = "Building Preview";
    private string buildingDefault = "Building Default";
    private string boostIncomeBonus = "Boost Income Bonus +";
    private string productionAllMine = "Production All Mine + ";
    private string boostIncomeDuration = "Boost Income Duration + ";
    private string managerBoostDuration = "Manager Boost Duration +";
    private string mineShaftTotalExtraction = "Mine Shaft Total Extraction x";
    private string elevatorTotalTransportation = "Elevator Total Transportation x";
    private string warehouseTotalTransportation = "Warehouse Total Transportation x";
    private string maximiumBoostImcomeDuration = "Maximium Boost Income Duration + ";
    private string notification = "Prestige more in any mine to unlock.";

    /// <summary>
    /// Holds the counters and accumulated bonuses; other code reads and restores it through
    /// Property.
    /// </summary>
    private Properties properties;
    private WaitForSeconds waitForSeconds;
    private RectTransform worldRectTransform;
    /// <summary>
    /// Blocks repeated opening while the open animation or popup is active; cleared by
    /// ClosePrestigeTower.
    /// </summary>
    private bool openPrestigeTower;
    private Coroutine shake;
    /// <summary>
    /// Resting position of the scroll view, restored when a shake ends.
    /// </summary>
    private Vector3 shakeCenter;

    public enum SkillTYPE
    {
        MinerSkin,
        AdsBoostTime,
        AdsBoostBonus,
        AssistantSkin,
        TransporterSkin,
        ManagerBoostTime,
        ProductionAllMine,
        MaximumAdsBoostTime,
    }

    [System.Serializable]
    public struct SkillTree
    {
        public SkillTYPE skillTYPE;
        public float effective;
    }

    [System.Serializable]
    public struct Properties
    {
        public int lastSkill;
        public int currentSkill;
        public float adsBoostTime;
        public float adsBoostBonus;
        public float managerBoostTime;
        public float productionAllMine;
        public float maximumAdsBoostTime;
    }

    public Properties Property
    {
        get { return properties; }
        set { properties = value; }
    }

    void Awake()
    {
        instance = this;
        animations = new Animation[floors.Length];
        for (int i = 0; i < animations.Length; i++)
        {
            animations[i] = floors[i].GetComponent<Animation>();
        }
        // Requires a clip with the name in animateClip on openAnimate; its length sets how long
        // OpenAnimate waits before showing the popup.
        waitForSeconds = new WaitForSeconds(openAnimate.GetClip(animateClip).length);
        worldRectTransform = openAnimate.gameObject.GetComponent<RectTransform>();
    }

    public void Initialize()
    {
        // When every earned upgrade is already built, the popup can be closed and Build is
        // disabled; otherwise Build must be used first.
        closeButton.SetActive(properties.currentSkill == properties.lastSkill);
        buildButton.interactable = !(properties.currentSkill == properties.lastSkill);
        prestigeLabel.text = properties.lastSkill + "/" + skillTree.Length.ToString();

        for (int i = 0; i < skillTree.Length; i++)
        {
            switch (skillTree[i].skillTYPE)
            {
                case SkillTYPE.MinerSkin:
                    skillLabel = mineShaftTotalExtraction;
                    break;
                case SkillTYPE.AdsBoostTime:
                    skillLabel = boostIncomeDuration;
                    break;
                case SkillTYPE.AdsBoostBonus:
                    skillLabel = boostIncomeBonus;
                    break;
                case SkillTYPE.ProductionAllMine:
                    skillLabel = productionAllMine;
                    break;
                case SkillTYPE.AssistantSkin:
                    skillLabel = elevatorTotalTransportation;
                    break;
                case SkillTYPE.ManagerBoostTime:
                    skillLabel = managerBoostDuration;
                    break;
                case SkillTYPE.TransporterSkin:
                    skillLabel = warehouseTotalTransportation;
                    break;
                case SkillTYPE.MaximumAdsBoostTime:
                    skillLabel = maximiumBoostImcomeDuration;
                    break;
            }
            // Skin entries show a plain multiplier after their label, while the others get a
            // percent sign.
            if (skillTree[i].skillTYPE == SkillTYPE.MinerSkin || skillTree[i].skillTYPE == SkillTYPE.AssistantSkin || skillTree[i].skillTYPE == SkillTYPE.TransporterSkin)
            {
                floors[i].transform.GetChild(0).GetComponent<Text>().text = skillLabel + skillTree[i].effective.ToString();
            }
            else
            {
                floors[i].transform.GetChild(0).GetComponent<Text>().text = skillLabel + skillTree[i].effective.ToString() + "%";
            }
            // Floors below lastSkill are drawn fully filled, and the rest show their child 1
            // object.
            floors[i].GetComponent<Image>().fillAmount = properties.lastSkill > i ? 1 : 0;
            floors[i].transform.GetChild(1).gameObject.SetActive(properties.lastSkill <= i);
            AddListener(floors[i].GetComponent<Button>(), i);
        }

        if (properties.currentSkill != properties.lastSkill)
        {
            // Scrolls so the next floor is in view; for example, an offset of 1000, 10 skills and
            // lastSkill 3 give y = -300.
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, -contentOffset / skillTree.Length * properties.lastSkill);
            graphic.ShowPopup(true, Graphic.Dialog.SkillBuilder);
            scrollRect.enabled = false;
        }
    }

    /// <summary>
    /// Floors that are already built ignore clicks; an unbuilt floor plays its preview and tells
    /// the player that more prestige is needed.
    /// </summary>
    void AddListener(Button button, int index)
    {
        button.onClick.AddListener(() =>
        {
            if (index < properties.lastSkill)
                return;
            floors[index].GetComponent<Animation>().Play(buildingPreview);
            Notify.instance.ShowNotification(notification);
            Sound.instance.Play("Notification");
        });
    }

    /// <summary>
    /// Raises the earned count and applies the entry at the previous count. For example, from 0 it
    /// becomes 1 and applies skillTree[0]. Stat bonuses add up in Properties, while skin entries
    /// unlock a skin with the entry's value. The floor is not drawn as built until Build runs.
    /// </summary>
    public void UpgradeSkillTree()
    {
        if (properties.currentSkill >= skillTree.Length)
            return;
        properties.currentSkill += 1;
        switch (skillTree[properties.currentSkill-1].skillTYPE)
        {
            case SkillTYPE.AdsBoostTime:
                properties.adsBoostTime += skillTree[properties.currentSkill - 1].effective;
                break;
            case SkillTYPE.AdsBoostBonus:
                properties.adsBoostBonus += skillTree[properties.currentSkill - 1].effective;
                break;
            case SkillTYPE.ManagerBoostTime:
                properties.managerBoostTime += skillTree[properties.currentSkill - 1].effective;
                break;
            case SkillTYPE.ProductionAllMine:
                properties.productionAllMine += skillTree[properties.currentSkill - 1].effective;
                break;
            case SkillTYPE.MaximumAdsBoostTime:
                properties.maximumAdsBoostTime += skillTree[properties.currentSkill - 1].effective;
                break;
            case SkillTYPE.MinerSkin:
                Collectible.instance.UnlockSkin(Collectible.SkinTYPE.Miner, skillTree[properties.currentSkill - 1].effective);
                break;
            case SkillTYPE.AssistantSkin:
                Collectible.instance.UnlockSkin(Collectible.SkinTYPE.Assistant, skillTree[properties.currentSkill - 1].effective);
                break;
            case SkillTYPE.TransporterSkin:
                Collectible.instance.UnlockSkin(Collectible.SkinTYPE.Transporter, skillTree[properties.currentSkill - 1].effective);
                break;
        }
    }

    /// <summary>
    /// Catches the built count up to the earned count; BuildAnimate then needs lastSkill to be at
    /// least 1.
    /// </summary>
    public void Build()
    {
        properties.lastSkill = properties.currentSkill;
        prestigeLabel.text = properties.lastSkill + "/" + skillTree.Length.ToString();
        buildButton.interactable = false;
        StartCoroutine(BuildAnimate());
    }

    /// <summary>
    /// Only the newest floor (index lastSkill - 1) is animated: the effect depends on whether its
    /// entry is a skin.
    /// </summary>
    IEnumerator BuildAnimate()
    {
        floors[properties.lastSkill - 1].transform.GetChild(1).gameObject.SetActive(false);
        SkillTYPE skillTYPE = skillTree[properties.lastSkill - 1].skillTYPE;
        if (skillTYPE == SkillTYPE.MinerSkin || skillTYPE == SkillTYPE.AssistantSkin || skillTYPE == SkillTYPE.TransporterSkin)
        {
            Instantiate(buildFXSpecial, floors[properties.lastSkill - 1].transform.position, Quaternion.identity);
        }
        else
        {
            Instantiate(buildFXNormal, floors[properties.lastSkill - 1].transform.position, Quaternion.identity);
        }
        Image image = floors[properties.lastSkill - 1].GetComponent<Image>();
        // Adds 0.05 fill every 0.05 seconds, so an empty floor fills in about 20 steps, roughly
        // one second.
        WaitForSeconds wait = new WaitForSeconds(0.05f);
        while (image.fillAmount < 1)
        {
            image.fillAmount += 0.05f;
            yield return wait;
        }
        // Unlocks closing and scrolling, which Initialize turned off while a build was pending.
        closeButton.SetActive(true);
        scrollRect.enabled = true;
    }

    public void OpenPrestigeTower()
    {
        if (openPrestigeTower)
            return;
        openPrestigeTower = true;
        openAnimate.Play(animateClip);
        StartCoroutine(OpenAnimate());
    }
    IEnumerator OpenAnimate()
    {
        // Waits for the open clip to finish before moving the list, closing the world map and
        // showing the popup.
        yield return waitForSeconds;
        content.anchoredPosition = new Vector2(content.anchoredPosition.x, -contentOffset / skillTree.Length * properties.lastSkill);
        worldMap.CloseWorldMap();
        graphic.ShowPopup(true, Graphic.Dialog.SkillBuilder);
        // Only unbuilt floors are reset to the default animation; built floors keep their state.
        for (int i = 0; i < animations.Length; i++)
        {
            if (i >= properties.lastSkill)
            {
                animations[i].Play(buildingDefault);
            }
        }
        Sound.instance.Play ("Popup");
    }

    public void ClosePrestigeTower()
    {
        openPrestigeTower = false;
        // Resets the scale and position of the object that the open clip plays on, so the next
        // open starts from its resting state.
        worldRectTransform.localScale = Vector3.one;
        worldRectTransform.anchoredPosition = Vector2.zero;
        graphic.ShowPopup(false, Graphic.Dialog.SkillBuilder);
    }

    /// <summary>
    /// If a shake is already running, it is stopped without re-reading the position. This keeps the
    /// original centre rather than a shaken offset.
    /// </summary>
    public void ScrollViewShake()
    {
        if (shake != null) StopCoroutine(shake);
        else shakeCenter = scrollView.position;
        shake = StartCoroutine(Shake());
    }
    IEnumerator Shake()
    {
        var time = shakeTime;
        while (time > 0)
        {
            // A random point within radius shakeAmount, with z dropped, so the view moves only on
            // screen.
            var point = Random.insideUnitSphere * shakeAmount;
            scrollView.position = shakeCenter + new Vector3(point.x, point.y, 0);
            time -= Time.deltaTime;
            yield return null;
        }
        // Snaps back to the stored centre and clears the handle, so the next call captures a fresh
        // centre.
        scrollView.position = shakeCenter;
        shake = null;
    }
}
