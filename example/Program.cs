// The start: builds the scene in code, as Unity's scene loading would, and runs it in frames of
// 1/60 s driven by typed commands (see README.md).
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GameScene {
    /// <summary>
    /// One frame of a 60 Hz game; Run and every accepted command advance the clock in steps of this
    /// length.
    /// </summary>
    public const float Frame = 1f / 60f;
    /// <summary>
    /// Six lane centres 2 units apart and symmetric about x = 0. The car starts in lane index 3, at
    /// x = 1.
    /// </summary>
    public static readonly float[] Lanes = { -5f, -3f, -1f, 1f, 3f, 5f };

    public ShinyRacingManager manager;
    public RacingCar car;
    public ScoreManager score;
    public RollingCity city;
    public EnemySpawn traffic;
    public ReviveManager revive;
    public SaveLoad saveLoad;
    public Admob1N1Manager ads;
    public Purchaser shop;

    static GameObject Obj(string name, GameObject parent = null, float x = 0f, float z = 0f, string tag = "Untagged") {
        var obj = new GameObject(name) { tag = tag };
        if (parent != null) obj.transform.parent = parent.transform;
        // This is set after the parent, so x and z are relative to the parent; y is always 0.
        obj.transform.localPosition = new Vector3(x, 0f, z);
        return obj;
    }

    static GameObject Box(GameObject obj, float width, float depth) {
        obj.AddComponent<Collider>().size = new Vector3(width, 2f, depth);
        return obj;
    }

    static GameObject Hidden(GameObject obj) {
        obj.SetActive(false);
        return obj;
    }

    static Text Label(string name, GameObject parent) {
        return Obj(name, parent).AddComponent<Text>();
    }

    /// <summary>A block of the track or the traffic: child 0 marks its far end.</summary>
    static GameObject Block(string name, float length) {
        GameObject block = Engine.Prefab(Obj(name));
        // Adding this child right after creating the block makes it child 0, the far end at z =
        // length.
        Obj("End", block, 0f, length);
        return block;
    }

    public static GameScene Build() {
        var scene = new GameScene();
        Obj("Main Camera", tag: "MainCamera").AddComponent<Camera>();
        GameObject canvas = Obj("Canvas");

        // The player's car, with its model (child 0), effects and sounds.
        GameObject carObj = Box(Obj("Player"), 1.5f, 2f);
        RacingCar car = scene.car = carObj.AddComponent<RacingCar>();
        GameObject model = Obj("Model", carObj);
        car.playerArray = Enumerable.Range(0, 3).Select(i => Obj("Car" + i, model)).ToArray();
        car.dieEffect = Hidden(Obj("DieEffect", carObj));
        car.shieldEffect = Hidden(Obj("ShieldEffect", carObj));
        car.explodestackEffect = Hidden(Obj("StackEffect", carObj));
        car.shiledObj = Hidden(Obj("Shield", carObj));
        car.explodeEffectPrefabs = Engine.Prefab(Obj("Explode"));
        car.explodeshieldEffectPrefabs = Engine.Prefab(Obj("ExplodeShield"));
        car.shieldText = Label("ShieldText", canvas);
        car.shieldTextPlayer = Label("ShieldTextPlayer", carObj);
        car.WidthPos = Lanes;
        car.camRot = new[] { -6f, -4f, -2f, 2f, 4f, 6f };
        car.moveSpeed = 0.1f;
        car.transform.position = new Vector3(Lanes[3], 0f, 0f);
        GameObject sounds = Obj("Sounds", carObj);
        Func<string, AudioSource> sound = name => Obj(name, sounds).AddComponent<AudioSource>();
        car.movingSound = sound("movingSound");
        car.gateSound = sound("gateSound");
        car.shieldSound = sound("shieldSound");
        car.enemyCrashSound = sound("enemyCrashSound");
        car.stackBonusSound = Enumerable.Range(0, 6).Select(i => sound("stackBonusSound" + i)).ToArray();

        // Just behind the car, across all lanes, the score trigger.
        ScoreManager score = scene.score = Box(Obj("ScoreTrigger", z: -4f), 14f, 2f).AddComponent<ScoreManager>();
        score._playerM = car;
        score.scoreText = Label("ScoreText", canvas);

        // The track: plain blocks and portal blocks with a gate across all lanes.
        RollingCity city = scene.city = Obj("RollingCity").AddComponent<RollingCity>();
        GameObject portal = Block("PortalBlock", 60f);
        // The gate is 14 wide, which spans every lane (-5 to 5 plus a car's width). It sits
        // halfway along the 60-long block.
        Box(Obj("Gate", portal, 0f, 30f, "Gate"), 14f, 4f);
        city.BlockPresets = new[] { Block("CityBlock", 60f) };
        city.BlockLastPresets = new[] { portal };

        // The traffic: rows 1 to 4 of six inactive cars, one for each lane.
        EnemySpawn traffic = scene.traffic = Obj("EnemySpawn").AddComponent<EnemySpawn>();
        traffic._playerM = car;
        traffic.EmptyEnemy = Block("EmptyEnemy", 40f);
        GameObject enemies = Block("Enemies", 60f);
        for (int row = 1; row <= 4; row++) {
            // The rows sit at z = 5, 15, 25 and 35, all inside the 60-long block.
            GameObject rowObj = Obj("Row" + row, enemies, 0f, row * 10f - 5f);
            // The enemy's index within its row equals its lane index, because the cars are created
            // in lane order.
            for (int lane = 0; lane < 6; lane++) Hidden(Box(Obj("Enemy", rowObj, Lanes[lane], 0f, "Enemy"), 1.5f, 2f));
        }
        traffic.EnemyPresets = new[] { enemies };
        traffic.itemPrefab = Box(Engine.Prefab(Obj("ShieldItem", tag: "Shield")), 1.5f, 2f);
        GameObject stack = Box(Engine.Prefab(Obj("StackItem", tag: "Stack")), 1.5f, 2f);
        // Child order follows creation: Part0 to Part2 are children 0 to 2, and Labels is child 3.
        for (int i = 0; i < 3; i++) Obj("Part" + i, stack);
        GameObject labels = Obj("Labels", stack);
        Obj("Back", labels);
        // Under Labels, Back is child 0 and x1 to x6 are children 1 to 6.
        for (int i = 1; i <= 6; i++) Obj("x" + i, labels);
        traffic.stackPrefab = stack;

        // The revive panel, shown at game over.
        GameObject panel = Hidden(Obj("RevivePanel", canvas));
        // The panel was hidden above, so it stays inactive until it is shown. Status and Command
        // read its activeSelf.
        ReviveManager revive = scene.revive = panel.AddComponent<ReviveManager>();
        revive.GlowRevive = Obj("GlowRevive", panel);
        revive.timerImg = Obj("Timer", panel).AddComponent<Image>();

        GameObject system = Obj("System");
        scene.saveLoad = system.AddComponent<SaveLoad>();
        scene.ads = system.AddComponent<Admob1N1Manager>();
        scene.shop = system.AddComponent<Purchaser>();
        ShinyRacingManager manager = scene.manager = system.AddComponent<ShinyRacingManager>();
        manager.saveLoad = scene.saveLoad;
        manager._playerM = car;
        manager._rcM = city;
        manager._esM = traffic;
        manager._scoreM = score;
        manager._reviveM = revive;
        manager._adM = scene.ads;
        manager.stackText = Label("StackText", canvas);
        // This chained assignment points all four back references at the same manager.
        car._srM = revive._srM = scene.ads._scM = scene.shop._scM = manager;
        car._rcM = city;
        car._esM = traffic;
        car._scoreM = score;
        return scene;
    }

    public void Run(float seconds) {
        // Stopping half a frame short keeps float drift from adding a frame: Run(1) steps exactly
        // 60 frames, Run(Frame) steps one, and Run(0) steps none.
        for (float t = 0f; t < seconds - Frame / 2f; t += Frame) Engine.Step(Frame);
    }

    public string State {
        // Title is tested first, so the title screen wins over the game-over flag.
        get { return city.mainFlag ? "title" : car.GameOverFlag ? "over" : "run"; }
    }

    public string Status() {
        // The invariant culture keeps "." as the decimal point. Shield shows 0 while no shield is
        // up.
        return string.Format(CultureInfo.InvariantCulture,
            "time {0:0.00} | lane {1} | score {2} | stack {3} | shield {4:0.0} | speed track {5:0.0} traffic {6:0.0} | {7}{8}",
            Time.time, car.currentPos, score.scoreNum, car.stackCnt, car.shieldFlag ? car.shieldTimer : 0f,
            city.speed, traffic.speed, State, revive.gameObject.activeSelf ? " | revive panel" : "");
    }

    /// <summary>Carries out one typed command; false when the program is to end.</summary>
    public bool Command(string line) {
        // Extra spaces are ignored. A blank line does nothing and runs no frame.
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        // This is read before the command runs, so "revive" and "continue" only work while the
        // panel is already showing.
        bool panel = revive.gameObject.activeSelf;
        switch (words[0]) {
            case "quit": return false;
            // When a guard fails, the case falls through to default and no frame runs.
            case "play" when State == "title": manager.GameStart(); break;
            case "left": Input.Press(KeyCode.LeftArrow); break;
            case "right": Input.Press(KeyCode.RightArrow); break;
            case "tap" when words.Length == 3: Input.Touch(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)); break;
            // This returns without the extra frame below, because Run already stepped the clock.
            case "wait" when words.Length == 2: Run(float.Parse(words[1], CultureInfo.InvariantCulture)); return true;
            case "revive" when panel: ads.ShowRewardAd(); break;
            case "continue" when panel: manager.ContinueEvent(); break;
            case "buy": shop.BuyNonConsumable(); break;
            case "restore": shop.RestorePurchases(); break;
            default: Console.WriteLine("not now: " + line + " (commands: play, left, right, tap X Y, wait SECONDS, revive, continue, buy, restore, quit)"); return true;
        }
        // Press and Touch hold only for the next frame, so each accepted command is followed by
        // exactly one frame that sees it.
        Engine.Step(Frame);
        return true;
    }

    static void Main() {
        GameScene scene = Build();
        // One frame lets Awake and Start run before any values are read.
        scene.Run(Frame);
        // Best scores are kept per entry of bestscore, indexed by currentBG.
        Console.WriteLine("best score " + scene.saveLoad.bestscore[scene.saveLoad.currentBG] + ", play count " + scene.saveLoad.playCount);
        Console.WriteLine(scene.Status());
        string line;
        while ((line = Console.ReadLine()) != null && scene.Command(line)) Console.WriteLine(scene.Status());
    }
}
