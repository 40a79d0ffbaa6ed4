using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts and joins the parts: loads the save, shows the title, starts a run, and handles game
/// over, revive, the end of a run, gates, stacks and the remove-ads purchase.
/// </summary>
public class ShinyRacingManager : MonoBehaviour {

    public SaveLoad saveLoad;
    public RacingCar _playerM;
    public RollingCity _rcM;
    public EnemySpawn _esM;
    public ScoreManager _scoreM;
    public ReviveManager _reviveM;
    public Admob1N1Manager _adM;
    public Text stackText;

    public float speedUpStep = 10f;

    float cityTargetSpeed;
    float enemyTargetSpeed;

    void Awake() {
        // Loaded before any Start, so Admob1N1Manager.Start reads the saved removeAd.
        saveLoad.Load();
        cityTargetSpeed = _rcM.targetspeed;
        enemyTargetSpeed = _esM.targetspeed;
    }

    void Start() {
        _playerM.setPlayer(saveLoad.currentPlayer);
        _rcM.Init(saveLoad.currentBG);
        Title();
    }

    /// <summary>
    /// The track drifts while the car and the traffic wait.
    /// </summary>
    void Title() {
        _rcM.mainFlag = true;
        _rcM.pauseFlag = true;
        _playerM.pauseFlag = true;
        _esM.pauseFlag = true;
    }

    /// <summary>
    /// The title's Play button.
    /// </summary>
    public void GameStart() {
        _rcM.mainFlag = false;
        _rcM.pauseFlag = _playerM.pauseFlag = _esM.pauseFlag = false;
        _rcM.GameOverFlag = _playerM.GameOverFlag = _esM.GameOverFlag = false;
        _rcM.SetTargetSpeed(cityTargetSpeed);
        _esM.SetTargetSpeed(enemyTargetSpeed);
        _scoreM.Init();
        _playerM.Init();
        _esM.Init();
    }

    public void GameOver() {
        _reviveM.gameObject.SetActive(true);
    }

    public void ReviveEvent() {
        _reviveM.gameObject.SetActive(false);
        saveLoad.reviveCount++;
        _playerM.transform.GetChild(0).gameObject.SetActive(true);
        _rcM.GameOverFlag = _playerM.GameOverFlag = _esM.GameOverFlag = false;
    }

    public void ContinueEvent() {
        _reviveM.gameObject.SetActive(false);
        if (saveLoad.bestscore[saveLoad.currentBG] < _scoreM.scoreNum) {
            saveLoad.bestscore[saveLoad.currentBG] = _scoreM.scoreNum;
        }
        saveLoad.playCount++;
        saveLoad.Save();
        if (!saveLoad.removeAd) {
            _adM.ShowInterstitialAd();
        }
        Title();
    }

    public void StackChange(int count) {
        stackText.text = count.ToString();
    }

    public void SpeedUp() {
        _rcM.SetTargetSpeed(_rcM.targetspeed + speedUpStep);
        _esM.SetTargetSpeed(_esM.targetspeed + speedUpStep);
    }

    public void purchasedRemoveAds() {
        saveLoad.removeAd = true;
        saveLoad.Save();
        _adM.hideBanner();
    }
}
