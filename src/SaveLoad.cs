/*
 * Holds the player's progress in public fields and persists them through PlayerPrefs. Save writes
 * each scalar under its own key, bools as 1 or 0 and the date as sortable text, and flattens the
 * four arrays into comma-joined strings. Load restores everything, but only when the "coin" key
 * exists; otherwise the fields keep their defaults. Awake marks entry 0 of both unlock arrays as
 * opened, and CoinUpSave adds coins and then saves.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SaveLoad : MonoBehaviour {

    public int coin;
    public int currentBG;
    public int currentPlayer;
    public int playCount;
    /// <summary>
    /// Five entries, saved as a comma-joined string such as "10,0,0,0,0".
    /// </summary>
    public int[] bestscore = new int[5];
    public int reviveCount;
    /// <summary>
    /// Each flag is saved through bool.ToString, giving "True" or "False".
    /// </summary>
    public bool[] player_opened = new bool[300];
    public bool[] bg_opened = new bool[300];
    public bool musicOn = true;
    public bool soundOn = true;
    public bool removeAd = false;
    public int attendanceCount;
    public int bonus_inarow;
    /// <summary>
    /// Ten ints, saved and restored the same way as bestscore.
    /// </summary>
    public int[] dummys = new int[10];
	public bool firstPlay = true;
    public int locale;
    public bool bgOn = true;
    public int duplicateCnt = 0;
    /// <summary>
    /// Stored in the sortable format ("s"), which DateTime.Parse reads back in every culture, so a
    /// change of the device's language or region keeps it readable.
    /// </summary>
    public DateTime lastPlayDate = DateTime.Now.Date;

    void Awake() {
        // Entry 0 of both arrays starts opened; a Load that finds saved data overwrites it with
        // the stored flag.
        player_opened[0] = true;
        bg_opened[0] = true;
    }

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }


    /// <summary>
    /// Saves every field, since Load reads them all once the coin key exists.
    /// </summary>
    public void CoinUpSave(int addAmount) {
        coin += addAmount;
        Save();
    }
    public void Save() {
        PlayerPrefs.SetInt("coin", coin);
        PlayerPrefs.SetInt("currentBG", currentBG);
        PlayerPrefs.SetInt("currentPlayer", currentPlayer);
        PlayerPrefs.SetInt("playCount", playCount);
        PlayerPrefs.SetInt("reviveCount", reviveCount);
        PlayerPrefs.SetInt("attendanceCount", attendanceCount);
        PlayerPrefs.SetInt("bonus_inarow", bonus_inarow);
        // PlayerPrefs has no bool type, so flags are stored as ints.
        PlayerPrefs.SetInt("musicOn", musicOn ? 1 : 0);
        PlayerPrefs.SetInt("soundOn", soundOn ? 1 : 0);
        PlayerPrefs.SetInt("removeAd", removeAd ? 1 : 0);
		PlayerPrefs.SetInt("firstPlay", firstPlay ? 1 : 0);
        PlayerPrefs.SetInt("locale", locale);
        PlayerPrefs.SetInt("bgOn", bgOn ? 1 : 0);
        PlayerPrefs.SetInt("duplicateCnt", duplicateCnt);
        PlayerPrefs.SetString("lastPlayDate", lastPlayDate.ToString("s"));

        // The separator is added only before the last element, so 300 flags give 299 commas and no
        // trailing one.
        string tempOpen = string.Empty;
        for (int i = 0; i < player_opened.Length; i++) {
            tempOpen += player_opened[i].ToString();
            if (i < player_opened.Length - 1) {
                tempOpen += ",";
            }
        }

        string tempBgOpen = string.Empty;
        for (int i = 0; i < bg_opened.Length; i++) {
            tempBgOpen += bg_opened[i].ToString();
            if (i < bg_opened.Length - 1) {
                tempBgOpen += ",";
            }
        }

        string tempDummys = string.Empty;
        for (int i = 0; i < dummys.Length; i++) {
            tempDummys += dummys[i].ToString();
            if (i < dummys.Length - 1) {
                tempDummys += ",";
            }
        }

        string tempBestScore = string.Empty;
        for (int i = 0; i < bestscore.Length; i++) {
            tempBestScore += bestscore[i].ToString();
            if (i < bestscore.Length - 1) {
                tempBestScore += ",";
            }
        }

        PlayerPrefs.SetString("player_opened", tempOpen);
        PlayerPrefs.SetString("bg_opened", tempBgOpen);
        PlayerPrefs.SetString("dummys", tempDummys);
        PlayerPrefs.SetString("bestscore", tempBestScore);

    }



    public void Load() {
        // The "coin" key alone marks saved data; without it Load leaves every field untouched.
        if (PlayerPrefs.HasKey("coin")) {
            coin = PlayerPrefs.GetInt("coin");
            currentBG = PlayerPrefs.GetInt("currentBG");
            currentPlayer = PlayerPrefs.GetInt("currentPlayer");
            playCount = PlayerPrefs.GetInt("playCount");
            reviveCount = PlayerPrefs.GetInt("reviveCount");
            attendanceCount = PlayerPrefs.GetInt("attendanceCount");
            bonus_inarow = PlayerPrefs.GetInt("bonus_inarow");
            // Any stored value other than 1 reads as false.
            musicOn = (PlayerPrefs.GetInt("musicOn") == 1) ? true : false;
            soundOn = (PlayerPrefs.GetInt("soundOn") == 1) ? true : false;
            removeAd = (PlayerPrefs.GetInt("removeAd") == 1) ? true : false;
			firstPlay = (PlayerPrefs.GetInt("firstPlay") == 1) ? true : false;
            locale = PlayerPrefs.GetInt("locale");
            bgOn = (PlayerPrefs.GetInt("bgOn") == 1) ? true : false;
            duplicateCnt = PlayerPrefs.GetInt("duplicateCnt");
            lastPlayDate = DateTime.Parse(PlayerPrefs.GetString("lastPlayDate"));

            string[] savedBestScore = PlayerPrefs.GetString("bestscore").Split(',');
            // The loop is bounded by the number of saved entries, so fields past a shorter saved
            // list keep their current values.
            for (int i = 0; i < savedBestScore.Length; i++) {
                bestscore[i] = Convert.ToInt32(savedBestScore[i]);
            }

            string[] savedPlayerOpened = PlayerPrefs.GetString("player_opened").Split(',');
            for (int i = 0; i < savedPlayerOpened.Length; i++) {
                // Only the exact text "True" becomes true, matching what Save writes.
                player_opened[i] = (savedPlayerOpened[i] == "True") ? true : false;
            }

            string[] savedBgOpened = PlayerPrefs.GetString("bg_opened").Split(',');
            for (int i = 0; i < savedBgOpened.Length; i++) {
                bg_opened[i] = (savedBgOpened[i] == "True") ? true : false;
            }


            string[] savedDummys = PlayerPrefs.GetString("dummys").Split(',');
            for (int i = 0; i < savedDummys.Length; i++) {
                dummys[i] = Convert.ToInt32(savedDummys[i]);
            }
        }
    }


}
