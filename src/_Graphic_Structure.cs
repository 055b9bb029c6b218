/*
 * Declares the serializable structs that group the Inspector references _Graphic writes to: main
 * screen labels, the completion and settings popups, the shared popup objects, and one struct each
 * for the mine shaft, elevator and warehouse popups. The three building structs share the same
 * information and features fields, so _Graphic handles them in parallel switch cases; they differ
 * only in their property labels. Their Text, Image, Button and RectTransform fields are component
 * references, so setting properties through a struct field still changes the shared UI objects.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class _Graphic
{
    /// <summary>
    /// System.Serializable lets Unity store and show these struct fields in the Inspector, which is
    /// how the fields in _Graphic get filled.
    /// </summary>
    [System.Serializable]
    public struct CompletePopup
    {
        public Text cashLabel;
        public Text superCashLabel;
        public GameObject rewardButton;
    }
    [System.Serializable]
    public struct ElevatorPopup
    {
        /// <summary>
        /// Header only groups fields in the Inspector and has no effect at run time.
        /// </summary>
        [Header("Infomation")]
        public Text level;
        public Text nextBoostAtLevel;
        /// <summary>
        /// Inner and outer bars whose widths LevelSlideDisplay sets between 36 and 300.
        /// </summary>
        public RectTransform levelSlideInner;
        public RectTransform levelSlideOuter;
        [Header("Properties")]
        public Text movementSpeed;
        public Text bonusMovementSpeed;
        public Text load;
        public Text bonusLoad;
        public Text loadingSpeed;
        public Text bonusLoadingSpeed;
        public Text totalTransportation;
        public Text bonusTotalTransportation;
        [Header("Features")]
        public Text upgradePrice;
        public Text upgradeLevel;
        public Button upgradeButton;
        /// <summary>
        /// UpgradeStepDisplay indexes its children 0 to 3 and moves upgradeHandle under one of
        /// them.
        /// </summary>
        public RectTransform upgradeSteps;
        public RectTransform upgradeHandle;
    }
    [System.Serializable]
    public struct MainScreen
    {
        public Text cash;
        public Text idleCash;
        public Text condition;
    }
    [System.Serializable]
    public struct MineShaftPopup
    {
        [Header("Infomation")]
        public Text level;
        public Text nextBoostAtLevel;
        public RectTransform levelSlideInner;
        public RectTransform levelSlideOuter;
        [Header("Properties")]
        public Text totalExtraction;
        public Text bonusTotalExtraction;
        public Text miners;
        public Text bonusMiners;
        public Text walkingSpeed;
        public Text bonusWalkingSpeed;
        public Text miningSpeed;
        public Text bonusMiningSpeed;
        public Text workerCapacity;
        public Text bonusWorkerCapacity;
        [Header("Features")]
        public Text upgradePrice;
        public Text upgradeLevel;
        public Button upgradeButton;
        public RectTransform upgradeSteps;
        public RectTransform upgradeHandle;
    }
    [System.Serializable]
    public struct Popup
    {
        /// <summary>
        /// overlay is shared by all dialogs; quitPopup is opened by Escape and closed by
        /// QuitCancel, while exitPopup is toggled through Dialog.Exit.
        /// </summary>
        public GameObject overlay;
        public GameObject exitPopup;
        public GameObject quitPopup;
        public GameObject boostPopup;
        public GameObject settingPopup;
        public GameObject managerPopup;
        public GameObject overviewPopup;
        public GameObject elevatorPopup;
        public GameObject completePopup;
        public GameObject mineShaftPopup;
        public GameObject warehousePopup;
    }
    [System.Serializable]
    public struct SettingPopup
    {
        public Text musicLabel;
        public Text soundLabel;
        public Image musicIcon;
        public Image soundIcon;
        /// <summary>
        /// The mute callbacks swap these two sprites onto musicIcon and soundIcon.
        /// </summary>
        public Sprite normalButton;
        public Sprite disableButton;
    }
    [System.Serializable]
    public struct WarehousePopup
    {
        [Header("Infomation")]
        public Text level;
        public Text nextBoostAtLevel;
        public RectTransform levelSlideInner;
        public RectTransform levelSlideOuter;
        [Header("Properties")]
        public Text totalTransportation;
        public Text bonusTotalTransportation;
        public Text transporter;
        public Text bonusTransporter;
        public Text walkingSpeed;
        public Text bonusWalkingSpeed;
        /// <summary>
        /// These two labels show the loadPerBox values, and walkingSpeed below them shows
        /// conveyorSpeed.
        /// </summary>
        public Text loadPerTransporter;
        public Text bonusloadPerTransporter;
        public Text loadingSpeed;
        public Text bonusLoadingSpeed;
        [Header("Features")]
        public Text upgradePrice;
        public Text upgradeLevel;
        public Button upgradeButton;
        public RectTransform upgradeSteps;
        public RectTransform upgradeHandle;
    }
}
