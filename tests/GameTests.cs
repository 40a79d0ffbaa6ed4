/*
 * Drives the game scene through whole-frame steps and checks the scene objects, saved prefs and
 * console log text after each step. The constructor sends console output into a per-test log,
 * points PlayerPrefs at a fresh temporary file, seeds the random generator, turns payment off and
 * loads the scene. Dispose deletes that file and puts back the platform, system name and culture
 * that some tests change. Tests must run one at a time because the console, PlayerPrefs path,
 * engine and store controller are static and shared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One test a job, through the scene that the start builds, in frames of 1/60 s.</summary>
public class GameTests : IDisposable {
    /// <summary>
    /// Captured once per type load and written back after every test, because the ad test sets an
    /// iOS system name.
    /// </summary>
    static readonly string android = SystemInfo.operatingSystem;
    readonly CultureInfo culture = CultureInfo.CurrentCulture;
    /// <summary>
    /// Console output lands here, so tests can assert on ad and store messages such as
    /// "interstitial".
    /// </summary>
    readonly StringWriter log = new StringWriter();
    GameScene scene;

    public GameTests() {
        // Output and the prefs path are redirected before Load, so messages and saves made while
        // the scene starts go to this test's log and file.
        Console.SetOut(log);
        PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "shinyracing-test-" + Guid.NewGuid() + ".txt");
        // A fixed seed makes traffic and item placement the same on every run, which the exact row
        // and block counts rely on.
        UnityEngine.Random.InitState(7);
        LocalStore.TakesPayment = false;
        scene = Load();
    }

    public void Dispose() {
        File.Delete(PlayerPrefs.path);
        Application.platform = RuntimePlatform.Android;
        SystemInfo.operatingSystem = android;
        CultureInfo.CurrentCulture = culture;
    }

    /// <summary>A new program run: the scene built anew, the store not yet initialized.</summary>
    static GameScene Load() {
        // The store controller is a static field that would otherwise survive a reload; clearing
        // it makes the purchaser initialize again, as on a new launch.
        Engine.Reset();
        typeof(Purchaser).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        GameScene loaded = GameScene.Build();
        // One frame runs so that start-up code has finished before the test issues commands.
        loaded.Run(GameScene.Frame);
        return loaded;
    }

    static IEnumerable<Transform> Kids(Transform parent) {
        return Enumerable.Range(0, parent.childCount).Select(parent.GetChild);
    }

    GameObject EnemyPrefab {
        // The traffic test treats children after the first as rows, so this is a car from the
        // first row of the first preset.
        get { return scene.traffic.EnemyPresets[0].transform.GetChild(1).GetChild(0).gameObject; }
    }

    /// <summary>A copy of the prefab in the car's lane at z, moving with the traffic.</summary>
    GameObject Put(GameObject prefab, float z) {
        GameObject obj = UnityEngine.Object.Instantiate(prefab);
        obj.SetActive(true);
        // Parenting to the traffic object makes the copy move with the traffic; x is taken from
        // the car so it lies in the car's lane.
        obj.transform.parent = scene.traffic.transform;
        obj.transform.position = new Vector3(scene.car.transform.position.x, 0f, z);
        return obj;
    }

    void Crash() {
        Put(EnemyPrefab, 0f);
        // A car placed at z 0 in the car's lane collides on the next frame.
        Engine.Step(GameScene.Frame);
    }

    [Fact]
    public void StartLoadsTheSaveAndTheTitleDriftsWhileTheCarAndTrafficWait() {
        scene.saveLoad.currentPlayer = 2;
        scene.saveLoad.Save();
        // Reloading checks that the saved choice of player, index 2, is applied at start: only the
        // third model is active.
        scene = Load();
        Assert.Equal(new[] { false, false, true }, scene.car.playerArray.Select(p => p.activeSelf));
        float city = scene.city.transform.position.z, traffic = scene.traffic.transform.position.z;
        scene.Run(1f);
        // On the title the city moves 10 units back in 1 s while the traffic stays put.
        Assert.Equal(-10f, scene.city.transform.position.z - city, 2);
        Assert.Equal(traffic, scene.traffic.transform.position.z);
        scene.Command("left");
        // Lane 3 is the starting lane (left in a run gives 2), so steering does nothing on the
        // title.
        Assert.Equal(3, scene.car.currentPos);
        Assert.Equal("title", scene.State);
    }

    [Fact]
    public void KeysAndTouchesMoveOneLaneWithinTheRoad() {
        scene.Command("play");
        // Taps at x 100 go left and at x 1000 right; the tap at y 1700 leaves the lane unchanged,
        // and lanes stop at 0 and 5.
        var steps = new[] {
            ("left", 2), ("tap 100 500", 1), ("tap 1000 500", 2), ("tap 100 1700", 2), ("left", 1), ("left", 0), ("left", 0),
            ("right", 1), ("right", 2), ("right", 3), ("right", 4), ("right", 5), ("tap 1000 500", 5),
        };
        foreach (var (command, lane) in steps) {
            scene.Command(command);
            Assert.Equal(lane, scene.car.currentPos);
        }
        // Half a second is enough for the car to reach the x of lane 5.
        scene.Run(0.5f);
        Assert.Equal(GameScene.Lanes[5], scene.car.transform.position.x);
    }

    [Fact]
    public void TheTrackRecyclesBlocksInFrontWithAGateInEvery16thCountedBlock() {
        scene.Run(1f);
        List<(string name, float z)> Recycled(float seconds) {
            // Blocks already listed are marked seen, so only blocks recycled during the period are
            // collected, with z read on the frame they appear.
            var seen = new HashSet<GameObject>(scene.city.CurrentBlockList);
            var added = new List<(string, float)>();
            for (float t = 0f; t < seconds; t += GameScene.Frame) {
                Engine.Step(GameScene.Frame);
                added.AddRange(scene.city.CurrentBlockList.Where(seen.Add).Select(b => (b.name, b.transform.position.z)));
            }
            return added;
        }
        var title = Recycled(10f);
        Assert.NotEmpty(title);
        Assert.DoesNotContain(title, b => b.name.StartsWith("Portal"));
        scene.Command("play");
        scene.traffic.pauseFlag = true;
        var run = Recycled(14f);
        // Every recycled block is placed far ahead of the car, beyond z 100.
        Assert.All(run, b => Assert.True(b.z > 100f));
        // Five blocks were counted as the track was built; none while on the title.
        var portals = run.Select((b, i) => (b.name, i)).Where(b => b.name.StartsWith("Portal")).Select(b => b.i);
        // With five blocks counted during the build, the 11th recycled block (index 10) is the
        // 16th counted and holds a gate; the next gate comes 16 blocks later at index 26.
        Assert.Equal(new[] { 10, 26 }, portals.Take(2));
    }

    [Fact]
    public void TrafficHasOneCarARowAStackAfter35RowsAndAShieldAfter235() {
        EnemySpawn traffic = scene.traffic;
        // Both counters start at zero so row numbers count from the first block made here.
        traffic.itemCnt = traffic.stackCnt = 0;
        var rows = new List<Transform>();
        for (int i = 0; i < 60; i++) {
            GameObject block = UnityEngine.Object.Instantiate(traffic.EnemyPresets[0]);
            traffic.SetEnemy(block.transform);
            // Child 0 of each block is skipped; the rest are its rows.
            rows.AddRange(Kids(block.transform).Skip(1));
        }
        // Returns the 1-based number of the first row with a child of that tag, or 0 if none has
        // one.
        int Row(string tag) => rows.FindIndex(r => Kids(r).Any(c => c.tag == tag)) + 1;
        // Row 36 is the last of a block and row 37 the first of the next: neither takes a stack.
        Assert.Equal(38, Row("Stack"));
        // Indexes 36 and 38 are rows 37 and 39, the rows either side of stack row 38, and both are
        // switched off.
        Assert.False(rows[36].gameObject.activeSelf);
        Assert.False(rows[38].gameObject.activeSelf);
        Assert.Equal(236, Row("Shield"));
        // Every active row holding only enemy cars shows exactly one of them.
        foreach (Transform row in rows.Where(r => r.gameObject.activeSelf && Kids(r).All(c => c.tag == "Enemy"))) {
            Assert.Single(Kids(row), c => c.gameObject.activeSelf);
        }
    }

    [Fact]
    public void EachCarThatPassesTheCarScoresOne() {
        scene.Command("play");
        // Raised to y 10 the car cannot collide, so the run lasts all 180 frames (3 s).
        scene.car.transform.position = new Vector3(scene.car.transform.position.x, 10f, 0f); // above the traffic
        var passed = new HashSet<GameObject>();
        for (int i = 0; i < 180; i++) {
            Engine.Step(GameScene.Frame);
            passed.UnionWith(Kids(scene.traffic.transform).SelectMany(Kids).SelectMany(Kids)
                .Where(c => c.tag == "Enemy" && c.gameObject.activeInHierarchy && c.position.z < -2f).Select(c => c.gameObject));
        }
        Assert.True(passed.Count > 3);
        // A car counts once on first being seen past z -2, so an equal score means each pass
        // scores exactly once.
        Assert.Equal(passed.Count, scene.score.scoreNum);
    }

    [Fact]
    public void TheShieldItemGivesFiveSecondsInWhichCarsHitAreDestroyed() {
        scene.Command("play");
        // The city is paused so no gate reaches the car, since a gate also gives a shield.
        scene.city.pauseFlag = true;
        Put(scene.traffic.itemPrefab, 0f);
        Engine.Step(GameScene.Frame);
        Assert.Equal("5.0", scene.car.shieldText.text);
        Assert.Equal("5.0", scene.car.shieldTextPlayer.text);
        Assert.True(scene.car.shieldText.gameObject.activeSelf);
        GameObject enemy = Put(EnemyPrefab, 0f);
        Engine.Step(GameScene.Frame);
        // The shielded hit removes the enemy from the traffic and the run goes on.
        Assert.DoesNotContain(enemy.transform, Kids(scene.traffic.transform));
        Assert.Equal("run", scene.State);
        scene.Run(5f);
        Assert.False(scene.car.shieldFlag);
        Assert.False(scene.car.shieldText.gameObject.activeSelf);
    }

    [Fact]
    public void AGateRaisesBothTargetSpeedsOnceAndGivesThreeSecondsOfShield() {
        scene.Command("play");
        // Traffic is paused so nothing can crash; up to 1200 frames (20 s) are stepped until the
        // city's target speed leaves 200.
        scene.traffic.pauseFlag = true;
        for (int i = 0; i < 1200 && scene.city.targetspeed == 200f; i++) Engine.Step(GameScene.Frame);
        Assert.Equal(210f, scene.city.targetspeed);
        Assert.Equal(110f, scene.traffic.targetspeed);
        // The timer counts down from 3 starting on the frame the gate was hit, so it is just under
        // 3.
        Assert.InRange(scene.car.shieldTimer, 2.9f, 3f);
        scene.Run(0.5f);
        // Half a second later the speed is still 210, showing the gate raised it only once.
        Assert.Equal(210f, scene.city.targetspeed);
    }

    [Fact]
    public void StacksAddTheirCountTimesHundredUpToFiveAndAMissedOneResetsIt() {
        scene.Command("play");
        // With both paused, only the stacks placed here reach the car.
        scene.traffic.pauseFlag = scene.city.pauseFlag = true;
        for (int i = 1; i <= 6; i++) {
            // The count is capped at 5, so the sixth stack adds 5 × 100 = 500, not 600.
            int before = scene.score.scoreNum, count = Math.Min(i, 5);
            Put(scene.traffic.stackPrefab, 0f);
            Engine.Step(GameScene.Frame);
            Assert.Equal(count, scene.car.stackCnt);
            Assert.Equal(before + count * 100, scene.score.scoreNum);
            Assert.Equal(count.ToString(), scene.manager.stackText.text);
            // The count keeps rising across these 1.1 s gaps, so waiting alone does not reset it.
            scene.Run(1.1f);
        }
        Put(scene.traffic.stackPrefab, -4f); // at the score trigger, behind the car
        Engine.Step(GameScene.Frame);
        Assert.Equal(0, scene.car.stackCnt);
        Assert.Equal("0", scene.manager.stackText.text);
    }

    [Fact]
    public void ACrashShowsTheRevivePanelWhoseTimerEndsTheRunAndSaves() {
        scene.Command("play");
        // A score of 7 before the crash is what the saved best list must start with.
        scene.score.ScoreUp(7);
        Crash();
        Assert.Equal("over", scene.State);
        Assert.True(scene.revive.gameObject.activeSelf);
        // The panel is still shown at 9.8 s and gone by 10.1 s.
        scene.Run(9.8f);
        Assert.True(scene.revive.gameObject.activeSelf);
        scene.Run(0.3f);
        Assert.Equal("title", scene.State);
        Assert.False(scene.revive.gameObject.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("playCount"));
        Assert.StartsWith("7,", PlayerPrefs.GetString("bestscore"));
        Assert.Contains("interstitial", log.ToString());
        // A new run starts from score 0 with the car's first child shown again.
        scene.Command("play");
        Assert.Equal("run", scene.State);
        Assert.Equal(0, scene.score.scoreNum);
        Assert.True(scene.car.transform.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void TheRewardedAdRevivesAndAnAdClosedBeforeItsRewardEndsTheRun() {
        scene.Command("play");
        Crash();
        scene.Command("revive");
        Assert.Contains("rewarded video", log.ToString());
        Assert.Equal("run", scene.State);
        Assert.False(scene.traffic.GameOverFlag || scene.city.GameOverFlag || scene.revive.gameObject.activeSelf);
        // The rewarded video revives at once and the revive is counted in the save.
        Assert.Equal(1, scene.saveLoad.reviveCount);
        Assert.True(scene.car.transform.GetChild(0).gameObject.activeSelf);
        Crash();
        scene.ads.HandleRewardedClosed(null, EventArgs.Empty); // as the ad network calls it
        Assert.Equal("title", scene.State);
        Assert.Equal(1, scene.saveLoad.playCount);
        // On iOS, whose system name has no API level, the ads still work.
        Application.platform = RuntimePlatform.IPhonePlayer;
        SystemInfo.operatingSystem = "iOS 12.1.4";
        scene.Command("play");
        Crash();
        scene.Command("revive");
        Assert.Equal(2, scene.saveLoad.reviveCount);
        Crash();
        // Declining the revive ends the run and returns to the title.
        scene.Command("continue");
        Assert.Equal("title", scene.State);
    }

    [Fact]
    public void RemoveAdsFailsUnpaidIsSavedWhenPaidAndRestoreIsRefusedOnAndroid() {
        // With payment off the purchase fails and nothing is saved.
        scene.Command("buy");
        Assert.Contains("OnPurchaseFailed", log.ToString());
        Assert.False(scene.saveLoad.removeAd);
        LocalStore.TakesPayment = true;
        scene.Command("buy");
        Assert.Equal(1, PlayerPrefs.GetInt("removeAd"));
        // The paid purchase is stored and the banner is hidden.
        Assert.Contains("banner  hidden", log.ToString());
        scene.Command("restore");
        Assert.Contains("Not supported on this platform", log.ToString());
    }

    [Fact]
    public void EveryFieldSavedComesBackAndWithNothingSavedTheDefaultsStay() {
        // Each call makes a new component holding only its default field values.
        SaveLoad Fresh() => new GameObject("Save").AddComponent<SaveLoad>();
        SaveLoad loaded = Fresh();
        loaded.Load();
        FieldInfo[] fields = typeof(SaveLoad).GetFields();
        // The temporary file is empty, so every public field keeps its default after loading.
        foreach (FieldInfo f in fields) Assert.Equal(f.GetValue(Fresh()), f.GetValue(loaded));

        SaveLoad coins = Fresh();
        // Saving coins alone writes enough for a later load to match that object on every field.
        coins.CoinUpSave(5);
        loaded = Fresh();
        loaded.Load();
        foreach (FieldInfo f in fields) Assert.Equal(f.GetValue(coins), f.GetValue(loaded));

        SaveLoad saved = Fresh();
        saved.coin = 5; saved.currentBG = 1; saved.currentPlayer = 2; saved.playCount = 3; saved.reviveCount = 4;
        saved.bestscore = new[] { 1, 2, 3, 4, 5 }; saved.player_opened[7] = true; saved.bg_opened[3] = true;
        saved.musicOn = saved.soundOn = saved.firstPlay = saved.bgOn = false; saved.removeAd = true;
        saved.attendanceCount = 6; saved.bonus_inarow = 7; saved.dummys[2] = 9; saved.locale = 2; saved.duplicateCnt = 8;
        saved.lastPlayDate = new DateTime(2026, 3, 4, 5, 6, 7);
        // Saving under German number and date formats and loading under US ones checks that saved
        // text reads back the same whatever the culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        saved.Save();
        CultureInfo.CurrentCulture = new CultureInfo("en-US"); // the device's region changed
        loaded = Fresh();
        loaded.Load();
        foreach (FieldInfo f in fields) Assert.Equal(f.GetValue(saved), f.GetValue(loaded));
    }
}
