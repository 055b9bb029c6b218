/*
 * Keeps the miner, assistant and transporter skin sets, the index worn in each set and the indexes
 * unlocked in each, and shows one set at a time in a popup. The tab picks the set, and Display
 * fills each slot from that set and marks it Equipped, Equip or Locked. Selecting an unlocked slot
 * stores its index, and for miners it also raises changeMinerSkin. Other code reads the worn
 * skin's multiplier and icon through GetSkinEffective and GetSkinIcon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Collectible : MonoBehaviour
{
    public static Collectible instance;

    [SerializeField] private Graphic graphic;
    [SerializeField] private Text title;
    [SerializeField] private Skin[] minerSkins;
    [SerializeField] private Skin[] assistantSkins;
    [SerializeField] private Skin[] transporterSkins;
    [SerializeField] private SkinItem[] skinItems;

    private string equipped = "Equipped";
    private string equip = "Equip";
    private string locked = "Locked";
    private string notification = "Prestige more in any mine to unlock.";

    private SkinTYPE skinTYPE;
    private Properties properties;

    public event Action<int> changeMinerSkin;

    public enum SkinTYPE
    {
        Miner,
        Assistant,
        Transporter,
    }

    [Serializable]
    public struct Skin
    {
        public string name;
        public float effective;
        public Sprite icon;
    }

    [Serializable]
    public struct SkinItem
    {
        public Image icon;
        public Text name;
        public Text effective;
        public Text state;
        public Button button;
    }

    [Serializable]
    public struct Properties
    {
        public int minerSkin;
        public int assistantSkin;
        public int transporterSkin;
        public List<int> minerUnlockSkin;
        public List<int> assistantUnlockSkin;
        public List<int> transporterUnlockSkin;

        /// <summary>
        /// In this fresh state index 0 is worn and unlocked in every set.
        /// </summary>
        public void Initialize()
        {
            minerSkin = 0;
            assistantSkin = 0;
            transporterSkin = 0;
            minerUnlockSkin = new List<int> { 0 };
            assistantUnlockSkin = new List<int> { 0 };
            transporterUnlockSkin = new List<int> { 0 };
        }
    }

    public Properties Property
    {
        get { return properties; }
        set { properties = value; }
    }

    private void Awake()
    {
        instance = this;
        for (int i = 0; i < skinItems.Length; i++)
        {
            AddListener(skinItems[i].button, i);
        }
    }

    /// <summary>
    /// The listener is built in a separate method so that each closure captures its own index; a
    /// lambda over the for variable i would see its final value instead.
    /// </summary>
    void AddListener(Button button, int index)
    {
        button.onClick.AddListener(() => SelectSkin(index));
    }

    public void Initialize()
    {
        skinTYPE = SkinTYPE.Miner;
        Display();
    }

    private void Display()
    {
        Skin[] skins = GetSkins(skinTYPE);
        title.text = skinTYPE.ToString();
        for (int i = 0; i < skinItems.Length; i++)
        {
            // Slots are filled from the set by position, so each set needs at least as many skins
            // as there are slots.
            skinItems[i].icon.sprite = skins[i].icon;
            skinItems[i].name.text = skins[i].name;
            skinItems[i].effective.text = "x" + skins[i].effective;
            // The worn index wins over unlocked, and any index not in the unlock list reads
            // Locked.
            skinItems[i].state.text = GetSkin(skinTYPE) == i ? equipped : GetUnlockSkin(skinTYPE).Contains(i) ? equip : locked;
        }
    }

    public void OpenCollectible()
    {
        Initialize();
        graphic.ShowPopup(true, Graphic.Dialog.Collectible);
        Sound.instance.Play("Popup");
    }

    public void SelectTab(int type)
    {
        skinTYPE = (SkinTYPE)type;
        Display();
    }

    public void SelectSkin(int index)
    {
        // A locked slot only shows the prestige notice and changes nothing.
        if (!GetUnlockSkin(skinTYPE).Contains(index))
        {
            Notify.instance.ShowNotification(notification);
            Sound.instance.Play("Notification");
            return;
        }

        switch (skinTYPE)
        {
            case SkinTYPE.Miner:
                properties.minerSkin = index;
                changeMinerSkin?.Invoke(index);
                break;
            case SkinTYPE.Assistant:
                properties.assistantSkin = index;
                break;
            case SkinTYPE.Transporter:
                properties.transporterSkin = index;
                break;
        }
        Display();
        Sound.instance.Play("Bonus");
    }

    public void UnlockSkin(SkinTYPE type, float effective)
    {
        // The skin is found by its multiplier, so the first skin in the set with that value is the
        // one unlocked; an index that is already unlocked is not added twice.
        int index = Array.FindIndex(GetSkins(type), (Skin target) => target.effective == effective);
        if (!GetUnlockSkin(type).Contains(index))
        {
            GetUnlockSkin(type).Add(index);
        }
    }

    public float GetSkinEffective(SkinTYPE type)
    {
        // The set is indexed by the worn index, which SelectSkin sets only to unlocked slot
        // indexes.
        return GetSkins(type)[GetSkin(type)].effective;
    }

    public Sprite GetSkinIcon(SkinTYPE type)
    {
        return GetSkins(type)[GetSkin(type)].icon;
    }

    private Skin[] GetSkins(SkinTYPE type)
    {
        switch (type)
        {
            case SkinTYPE.Assistant:
                return assistantSkins;
            case SkinTYPE.Transporter:
                return transporterSkins;
            // Any value other than Assistant or Transporter falls back to the miner set, as it
            // does in GetSkin and GetUnlockSkin.
            default:
                return minerSkins;
        }
    }

    private int GetSkin(SkinTYPE type)
    {
        switch (type)
        {
            case SkinTYPE.Assistant:
                return properties.assistantSkin;
            case SkinTYPE.Transporter:
                return properties.transporterSkin;
            default:
                return properties.minerSkin;
        }
    }

    /// <summary>
    /// Properties is a struct, but the unlock lists it holds are shared references, so the list
    /// returned here is the stored one and UnlockSkin's Add changes the kept state.
    /// </summary>
    private List<int> GetUnlockSkin(SkinTYPE type)
    {
        switch (type)
        {
            case SkinTYPE.Assistant:
                return properties.assistantUnlockSkin;
            case SkinTYPE.Transporter:
                return properties.transporterUnlockSkin;
            default:
                return properties.minerUnlockSkin;
        }
    }

    public void CloseCollectible()
    {
        graphic.ShowPopup(false, Graphic.Dialog.Collectible);
    }
}
