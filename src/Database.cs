/*
 * Holds the player's save data as a single Data struct, stored as JSON in PlayerPrefs under
 * dataName. Awake loads it and SetData replaces and writes it at once. The nested Data and Mine
 * structs define the saved layout, and their Initialize methods set up a fresh save with one
 * starting mine.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Database : MonoBehaviour
{
    #region instance

    /// <summary>
    /// The first instance is kept across scene loads. Later copies are destroyed in Awake.
    /// </summary>
    public static Database instance;

    #endregion

    #region Privates Variables

    private Data data;
    #endregion

    #region Serialized Variables

    [SerializeField] private string dataName;
    #endregion

    #region Properties

    public Data GetData { get => data;}

    #endregion

    #region Events

    public void SetData(Data data)
    {
        this.data = data;
        PlayerPrefs.SetString(dataName, JsonUtility.ToJson(data));
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            if (instance != this)
            {
                Destroy(gameObject);
            }
        }

        // When nothing is saved yet, the serialized current value is parsed back, so data keeps
        // its default. Data.Initialize is not called here.
        data = JsonUtility.FromJson<Data>(PlayerPrefs.GetString(dataName, JsonUtility.ToJson(data)));
    }

    /// <summary>
    /// Returns 1 only on the first call on a device and 0 after that. Only the key's presence
    /// matters, not the stored value.
    /// </summary>
    public int FirstOpen()
    {
        if (PlayerPrefs.HasKey("FirstOpen"))
        {
            return 0;
        }
        else
        {
            PlayerPrefs.SetInt("FirstOpen", 0);
            return 1;
        }
    }

    #endregion

    #region CLass && Struct

    [Serializable]
    public struct Data
    {
        public double cash;

        public bool pigGift;
        public bool mission;

        public int superCash;
        public int targetMine;
        public int dailyGifts;
        public int foreverBoost;
        public int idleCashBoost;

        public string lastGift;

        public List<Mine> mine;

        public List<Item> itemList;
        public List<ManagerCard> cards;

        public SkillBuilder.Properties skill;
        public DailyMission.Properties quest;
        public Collectible.Properties collectible;

        /// <summary>
        /// Both boosts start at 1 rather than 0. Fields not named here, such as cash and superCash,
        /// keep their current values.
        /// </summary>
        public void Initialize()
        {
            foreverBoost = 1;
            idleCashBoost = 1;

            itemList = new List<Item>();
            cards = new List<ManagerCard>();
            collectible = new Collectible.Properties();
            collectible.Initialize();
            Mine firstMine = new Mine();
            firstMine.Initialize();

            mine = new List<Mine>();
            mine.Add(firstMine);
        }
    }

    [Serializable]
    public struct Mine
    {
        public double idleCash;
        
        public string offline;

        public int fenceIndex;
        public int resetCount;
        public int adsBoostRemaining;
        public int elevatorRecruitment;
        public int warehouseRecruitment;
        public int mineShaftRecruitment;

        public List<Profile> profile;

        public Fence.Properties fence;

        public List<Item> itemList;
        public List<ItemBoost> itemBoost;

        public Elevator.Properties elevator;
        public Warehouse.Properties warehouse;

        public List<MineShaft.Properties> mineShaft;

        /// <summary>
        /// Resets the counters and gives each list and property struct a new empty instance, so a
        /// new mine shares no collections with an older one.
        /// </summary>
        public void Initialize()
        {
            idleCash = 0;
            fenceIndex = 0;
            adsBoostRemaining = 0;
            offline = string.Empty;
            elevatorRecruitment = 0;
            warehouseRecruitment = 0;
            mineShaftRecruitment = 0;

            itemList = new List<Item>();
            profile = new List<Profile>();
            fence = new Fence.Properties();
            itemBoost = new List<ItemBoost>();
            elevator = new Elevator.Properties();
            warehouse = new Warehouse.Properties();
            mineShaft = new List<MineShaft.Properties>();
        }
    }

    #endregion
}
