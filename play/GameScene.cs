// Scene 1, the game, and the prefabs it and PUN load by path. The camera looks down on the x-z
// plane from +z: a joystick pushed right moves a player toward -x, pushed up toward -z.
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using static Build;

public static class GameScene
{
    static GameObject Bullet, UpgradedBullet, Smoke, Enemy, SmallEnemy, Turret, HealthPotion;
    static Weapon[] Weapons;

    static GameObject Prefab(string path, GameObject prefab)
    {
        Resources.Prefabs[path] = prefab;
        return prefab;
    }

    public static void BuildPrefabs()
    {
        Weapons = new[]
        {
            new Weapon(0, "Rifle", "AK47", Obj("AK47")), new Weapon(1, "Shotgun", "SawedOff", Obj("SawedOff")),
            new Weapon(2, "Launcher", "RocketLauncher", Obj("RocketLauncher")), new Weapon(3, "Magic", "Wand", Obj("Wand"))
        };
        foreach (var weapon in Weapons) weapon.Model.AddComponent<MeshRenderer>();

        var smoke = (Smoke = Obj("Smoke")).AddComponent<ParticleSystem>();
        smoke.loop = false;
        smoke.destroyOnStop = true;
        Bullet = Prefab("PhotonEffectPrefabs/Bullet", Projectile("Bullet"));
        UpgradedBullet = Prefab("PhotonEffectPrefabs/UpgradedBullet", Projectile("UpgradedBullet"));
        Prefab("PhotonEffectPrefabs/FloatingDamage", Floating("FloatingDamage", Color.red));
        Prefab("PhotonEffectPrefabs/FloatingHealing", Floating("FloatingHealing", Color.green));

        Prefab("PhotonPrefabs/Defender", Player("Defender", 0, 0));
        Prefab("PhotonPrefabs/Mechanic", Player("Mechanic", 1, 3));
        SmallEnemy = Prefab("PhotonPrefabs/SmallEnemy", Zombie<Zombie>("SmallEnemy", 20, 3f, 5, 2f));
        Enemy = Prefab("PhotonPrefabs/Enemy", Zombie<NetworkZombie>("Enemy", 40, 2f, 10, 5f));
        var splits = Enemy.GetComponent<EnemyController>();
        splits.SpawnChildren = true;
        splits.SpawnMargin = 1f;
        splits.ChildPrefab = SmallEnemy;
        Turret = Prefab("PhotonPrefabs/Turret", TurretPrefab());

        HealthPotion = Prefab("PhotonPotionPrefabs/HealthPotion", Obj("HealthPotion", tag: "Potion"));
        HealthPotion.AddComponent<PhotonView>();
        HealthPotion.AddComponent<PotionSpawnerView>();
        HealthPotion.AddComponent<OffscreenMarker>().Marker = Obj("Marker", HealthPotion, active: false);
    }

    static GameObject Projectile(string name)
    {
        var projectile = Obj(name);
        projectile.AddComponent<PhotonView>();
        projectile.AddComponent<ProjectileFollowView>();
        return projectile;
    }

    static GameObject Floating(string name, Color color)
    {
        var text = Obj(name);
        text.AddComponent<PhotonView>();
        text.AddComponent<FloatingText>();
        text.AddComponent<TMPro.TextMeshPro>().color = color;
        return text;
    }

    /// <summary>Model, health bar and crosshair, found by tag among an entity's children.</summary>
    static GameObject EntityParts(GameObject root, Entity entity, int health, float speed)
    {
        root.AddComponent<PhotonView>();
        entity.StartingHealth = health;
        entity.MovementSpeed = speed;
        entity.RotationSpeed = 10;
        root.AddComponent<Rigidbody>();
        var model = Obj("Model", root, tag: "Model");
        model.AddComponent<Animator>();
        var bar = Obj("HealthBar", root, y: 2f, tag: "HealthBar");
        bar.AddComponent<Slider>();
        Obj("Crosshair", root, tag: "Crosshair", active: false).AddComponent<SpriteRenderer>();
        return model;
    }

    static GameObject Player(string name, int networkClass, int weaponId)
    {
        var player = Obj(name, tag: "Player");
        var controller = player.AddComponent<PlayerController>();
        var model = EntityParts(player, controller, 100, 5f);
        controller.networkClass = networkClass;
        controller.SpectateOnDeath = true;
        controller.placeMargin = new Vector3(0, 0, -2);
        controller.Set("indicatePotionsHealth", 50);
        var attack = player.AddComponent<NetworkPlayerAttacks>();
        attack.EnableCrosshair = true;
        attack.AttackDamage = 10f;
        attack.FireRate = 2f;
        attack.AttackSpeed = 15f;
        attack.ProjectilePrefab = Bullet;
        player.AddComponent<SerializeView>();
        player.AddComponent<PhotonTransformView>();
        player.AddComponent<SphereCollider>();

        var weapons = model.AddComponent<WeaponManager>();
        weapons.WeaponEnabled = true;
        weapons.WeaponID = weaponId;
        weapons.Weapons = Weapons;
        var bar = player.transform.Find("HealthBar").gameObject;
        foreach (var part in new[] { "Nickname", "Coins" })
        {
            var holder = Obj(part, bar);
            holder.AddComponent<Image>();
            Label(holder, "Text", "");
        }

        var stick = Obj("Joystick", player, tag: "Joystick");
        stick.AddComponent<Canvas>();
        var joystick = stick.AddComponent<FloatingJoystick>();
        var background = Obj("Background", stick);
        joystick.background = background.AddComponent<RectTransform>();
        joystick.background.anchoredPosition = new Vector2(150, 150);
        joystick.handle = Obj("Handle", background).AddComponent<RectTransform>();
        return player;
    }

    static GameObject Zombie<T>(string name, int health, float speed, int coins, float damage) where T : Attack
    {
        var enemy = Obj(name, tag: "Enemy");
        var controller = enemy.AddComponent<EnemyController>();
        EntityParts(enemy, controller, health, speed);
        controller.DespawnOnDeath = true;
        controller.SmokeOnDeath = true;
        controller.SmokePrefab = Smoke;
        controller.DropCoinsOnDeath = coins;
        var attack = enemy.AddComponent<T>();
        attack.AttackDamage = damage;
        // Compared with a squared distance: enemies hit from 1.5 units.
        attack.AttackRange = 2.25f;
        attack.FireRate = 1f;
        enemy.AddComponent<NetworkEnemyView>();
        enemy.AddComponent<PhotonTransformView>();
        enemy.AddComponent<SphereCollider>();
        return enemy;
    }

    static GameObject TurretPrefab()
    {
        var turret = Obj("Turret", tag: "Turret");
        var controller = turret.AddComponent<InteractibleController>();
        var model = EntityParts(turret, controller, 100, 0f);
        controller.interactibleType = "Turret";
        controller.interactibleState = "Friendly";
        controller.healthLossOverTimePeriod = 2;
        controller.repairIncrement = 10;
        controller.repairDecay = 5;
        controller.SmokePrefab = Smoke;
        controller.doorsActive = controller.turretActive = true;
        controller.enemyHealthBarFill = controller.countDownHealthBarFill = Color.red;
        controller.brokenHealthBarFill = Color.yellow;
        controller.friendlyHealthBarFill = Color.green;
        controller.enemyHealthBarBackground = controller.brokenHealthBarBackground = controller.friendlyHealthBarBackground = controller.countDownHealthBarBackground = Color.black;
        controller.invisibleColor = Color.clear;
        var attack = turret.AddComponent<NetworkTurretAttacks>();
        attack.turretHead = Obj("Head", model, y: 1f);
        attack.Crosshair = turret.transform.Find("Crosshair").gameObject;
        attack.AttackDamage = 5f;
        attack.FireRate = 1f;
        attack.AttackSpeed = 15f;
        attack.ProjectilePrefab = Bullet;
        turret.AddComponent<InteractibleControllerView>();
        // The mechanic's repair range.
        var range = turret.AddComponent<SphereCollider>();
        range.isTrigger = true;
        range.radius = 2f;
        var bar = turret.transform.Find("HealthBar").gameObject;
        Obj("Fill", bar, tag: "HealthBarFill").AddComponent<Image>();
        Obj("Background", bar, tag: "HealthBarBackground").AddComponent<Image>();
        var smoke = Obj("BrokenSmoke", turret).AddComponent<ParticleSystem>();
        controller.brokenSmokeEffect = smoke.gameObject;
        (controller.circleEffect = Obj("Circle", turret, active: false)).AddComponent<ParticleSystem>();
        controller.brokenGearsEffect = Obj("Gears", turret, active: false);
        return turret;
    }

    static T Trigger<T>(GameObject go) where T : Collider
    {
        var trigger = go.AddComponent<T>();
        trigger.isTrigger = true;
        return trigger;
    }

    static Path_Manager Points(string name, GameObject parent, params float[] xz)
    {
        var row = Obj(name, parent);
        for (int i = 0; i < xz.Length; i += 2) Obj(name + i / 2, row, xz[i], 0, xz[i + 1]);
        return row.AddComponent<Path_Manager>();
    }

    public static void Load(World world)
    {
        var setupObject = Obj("GameSetup", tag: "GameSetup");
        var setup = setupObject.AddComponent<GameSetupController>();
        setup.Set("playerPrefab_Defender", "Defender").Set("playerPrefab_Mechanic", "Mechanic").Set("menuSceneIndex", 0);
        setup.playerSpawnPoints = Points("PlayerSpawn", setupObject, 0, 0, 2, 0);

        var hud = Obj("HUD");
        hud.AddComponent<Canvas>();
        var counter = Label(hud, "WaveCounter", "");
        counter.gameObject.SetActive(false);
        var banner = Obj("WaveBanner", hud);
        banner.AddComponent<Animator>();
        var bar = Obj("NextWaveBar", hud).AddComponent<Slider>();
        var gameOver = Obj("GameOver", hud, active: false);
        var gameOverText = Label(gameOver, "GameOverText", "");
        Button(gameOver, "LeaveButton", "Leave", setup.Disconnect);

        var waves = Obj("WaveManager");
        waves.AddComponent<PhotonView>().ViewID = 1;
        var view = waves.AddComponent<GameSetupView>();
        waves.AddComponent<Rigidbody>();
        Trigger<BoxCollider>(Obj("StartWaveTrigger", waves, 0, 0, -6)).size = new Vector3(2, 2, 2);
        view.enemySpawnPoints = Points("EnemySpawn", null, -12, -12, 12, -12, 12, 12, -12, 12);
        view.Set("enemyPrefab_1", Enemy);
        view.waveStartReady = true;
        view.staticWaveIndicator = counter.gameObject;
        view.waveIndicator = banner;
        view.waveText = Label(banner, "WaveText", "").gameObject;
        view.waveTextNumber = Label(banner, "WaveNumber", "").gameObject;
        view.nextWaveProgressBar = bar.gameObject;
        view.nextWaveTimer = 5f;
        view.gameOverObject = gameOver;
        view.gameOverText = gameOverText.gameObject;

        var interactibles = Obj("Interactibles");
        var potions = interactibles.AddComponent<InteractiblesSetup>();
        var healthPoints = Points("HealthSpawn", interactibles, 5, 3, -5, 3, 5, -3, -5, -3, 0, -9);
        foreach (var point in healthPoints.GetComponentsInChildren<Transform>())
        {
            if (point == healthPoints.transform) continue;
            point.gameObject.AddComponent<PotionSpawner>().Set("HealthPrefab", HealthPotion);
            Trigger<SphereCollider>(point.gameObject).radius = 1f;
        }
        potions.HealthSpawnPoints = healthPoints.gameObject;
        potions.HealthSpawnFrequency = 15;
        potions.HealthBonus = 25;
        potions.AllPotions = Obj("Potions", interactibles);

        BuildShop();

        var gridObject = Obj("Grid", tag: "Grid");
        var grid = gridObject.AddComponent<CustomGrid>();
        grid.target = Obj("Target", gridObject);
        grid.grid = Obj("GridLines", gridObject, active: false);
        grid.structure = Obj("Structure", gridObject, active: false);
        grid.structure.AddComponent<Structure>().isValid = true;
        grid.structure.AddComponent<MeshRenderer>();
        Trigger<BoxCollider>(grid.structure).size = new Vector3(1.6f, 2, 1.6f);
        grid.gridSize = 2f;
        grid.validPlacement = Color.green;
        grid.invalidPlacement = Color.red;
        grid.Set("ValidPlacement", Obj("ValidMark", gridObject, active: false)).Set("InvalidPlacement", Obj("InvalidMark", gridObject, active: false))
            .Set("marginFinal", new Vector3(1, 0, 1)).Set("lock_Y", true);

        var walls = Obj("Walls");
        foreach (var (x, z, width, depth) in new[] { (8f, 8f, 4f, 1f), (-8f, -2f, 1f, 4f) })
        {
            var wall = Obj("Wall", walls, x, 0, z, tag: "Collider");
            wall.AddComponent<BoxCollider>().size = new Vector3(width, 2, depth);
            wall.AddComponent<Rigidbody>();
        }

        var spot = Obj("TurretSpot", null, -4, 0, -6);
        spot.AddComponent<PhotonView>().ViewID = 2;
        spot.AddComponent<InteractibleSpawner>().PhotonInteractibleObject = Turret;
        spot.AddComponent<InteractibleSpawnerView>();
        Trigger<SphereCollider>(spot).radius = 1f;
    }

    static void BuildShop()
    {
        var gumball = Obj("Gumball", null, 0, 0, 6);
        var shop = gumball.AddComponent<IngameShop>();
        Trigger<SphereCollider>(gumball).radius = 1.5f;
        shop.enableWhenCanBuy = new[] { Obj("BuyGlow", gumball, active: false) };
        shop.reviveNotification = Label(gumball, "ReviveNotice", "Your teammate is down: revive them at the shop").gameObject;
        shop.reviveNotification.SetActive(false);
        var broke = Label(gumball, "NotEnoughMoney", "Not enough money").gameObject;
        broke.SetActive(false);
        shop.localCards = new System.Collections.Generic.List<GameObject>();

        GameObject ShopCanvas(string name, string card, int price, string description, System.Func<Card, UnityEngine.Events.UnityAction> buy, out GameObject revive)
        {
            var canvas = Obj(name, gumball);
            canvas.AddComponent<Canvas>();
            var cardObject = Obj(card, canvas);
            var c = cardObject.AddComponent<Card>();
            c.cardNameObject = Label(cardObject, "Name", "").gameObject;
            c.cardPriceObject = Label(cardObject, "Price", "").gameObject;
            c.cardDescriptionObject = Label(cardObject, "Description", "").gameObject;
            c.outOfStockObject = Label(cardObject, "OutOfStock", "Out of stock").gameObject;
            c.disabledCardObject = Obj("Disabled", cardObject);
            c.ShopLink = gumball;
            c.NotEnoughMoneyLink = broke;
            c.cardName = card;
            c.cardPrice = price;
            c.cardDescription = description;
            c.cardActive = true;
            c.enoughMoney = Color.green;
            c.notEnoughMoney = Color.red;
            c.turretPrefab = Turret;
            c.UpgradedShootingPrefab = UpgradedBullet;
            cardObject.AddComponent<Button>().onClick.AddListener(buy(c));

            revive = Obj("ReviveCard", canvas, active: false);
            var r = revive.AddComponent<Revive>();
            r.shopObject = gumball;
            r.NotEnoughMoneyObject = broke;
            r.cardPriceObject = Label(revive, "Price", "").gameObject;
            r.revivePrice = 20;
            r.enoughMoney = Color.green;
            r.notEnoughMoney = Color.red;
            revive.AddComponent<Button>().onClick.AddListener(r.ReviveRemotePlayer);
            Button(canvas, "CloseButton", "Close", shop.CloseShop);
            return canvas;
        }

        shop.shopCanvasMenu_Defender = ShopCanvas("DefenderShop", "WeaponUpgrade", 30, "Damage 25 and stronger shots", c => c.BoughtWeapon, out shop.reviveButton_Defender);
        shop.shopCanvasMenu_Mechanic = ShopCanvas("MechanicShop", "TurretCard", 20, "A turret to place on the grid", c => c.BoughtTurret, out shop.reviveButton_Mechanic);
        var turretCard = shop.shopCanvasMenu_Mechanic.GetComponentInChildren<Card>();
        turretCard.constantPrice = false;
        turretCard.priceList = new[] { 20, 30, 40 };
        shop.revivePrice = 20;
    }
}
