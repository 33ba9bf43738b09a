// Potions, the gumball shop and what it sells, turrets, revive and weapon models as two players do
// them; then the rules they rest on (potion retries, healing cap, prices, placement, turret states).
using System;
using System.Globalization;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test plays through Game() or a three-player lobby. Walk moves a player by console drags,
/// and Within polls until a check holds.
/// </summary>
public class ShopTests : Players
{
    static readonly string[] Both = { "alice", "bob" };

    /// <summary>
    /// Invariant culture keeps a dot in console numbers, and "0.###" drops trailing zeros, so 1.10
    /// gives "1.1" and 2 gives "2".
    /// </summary>
    static string F(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>A straight walk at full tilt by (dx, dz), then a stop.</summary>
    void Walk(Session s, string who, float dx, float dz)
    {
        // len also sets the wait below, because at full tilt a player covers 5 units a second.
        float len = Mathf.Sqrt(dx * dx + dz * dz);
        // The drag runs 100 px from (150, 150) against the wanted direction. Walk(0, 5.5) drags to
        // (150, 50) and waits 1.1 s.
        Play(s, $"{who} touch 150 150; {who} drag {F(150 - 100 * dx / len)} {F(150 - 100 * dz / len)}; wait {F(len / 5)}; {who} release; wait 0.1");
    }

    /// <summary>
    /// The player object this world owns, whichever class it is.
    /// </summary>
    static PlayerController Me() => GameObject.FindGameObjectsWithTag("Player").First(p => p.GetComponent<PhotonView>().IsMine).GetComponent<PlayerController>();
    static PlayerController Pc(string cls) => GameObject.Find(cls + "(Clone)").GetComponent<PlayerController>();
    /// <summary>
    /// Gives null, not an exception, when no turret exists.
    /// </summary>
    static InteractibleController Turret() => GameObject.Find("Turret(Clone)")?.GetComponent<InteractibleController>();
    static Color Preview() => GameObject.Find("Structure").GetComponent<MeshRenderer>().material.GetColor("_BaseColor");
    static Vector3 Cell() => GameObject.Find("Structure").transform.position;
    /// <summary>
    /// Sets coins only in that player's world.
    /// </summary>
    static void Coins(Session s, string who, int coins) => In(s, who, () => Me().playerCoins = coins);
    static void All(Session s, Action act) { foreach (var w in Both) Do(s, w, act); }
    static Vector3[] Potions() => GameObject.FindGameObjectsWithTag("Potion").Select(p => p.transform.position).ToArray();
    /// <summary>
    /// The console answers a show of nothing with a line starting "?".
    /// </summary>
    bool Shows(Session s, string who, string what) => !Screen(s, $"{who} show {what}").StartsWith("?");

    /// <summary>Bob walks to the gumball with 100 coins and buys a turret.</summary>
    Session TurretBought()
    {
        var s = Game();
        // From the origin to z 5.5, where the gumball shop opens.
        Walk(s, "bob", 0, 5.5f);
        Coins(s, "bob", 100);
        // The turret card costs 20, leaving 80.
        Play(s, "wait 0.1; bob click TurretCard");
        return s;
    }

    /// <summary>Runs 0.1 s at a time until the check holds, for at most the seconds given.</summary>
    static bool Within(Session s, float seconds, Func<bool> check)
    {
        // The check runs before each wait, at t = 0, 0.1 and so on up to the limit. A limit of 2.2
        // allows about 23 checks.
        for (float t = 0; t <= seconds; t += 0.1f, s.Wait(0.1f)) if (check()) return true;
        return false;
    }

    /// <summary>Makes the master's next random spawn point the given index.</summary>
    static void NextPick(int index)
    {
        int seed = 0;
        // Tries seeds 1, 2 and so on until Range(0, 5) gives the index, then seeds again so the
        // next Range(0, 5) call repeats that value.
        do UnityEngine.Random.InitState(++seed); while (UnityEngine.Random.Range(0, 5) != index);
        UnityEngine.Random.InitState(seed);
    }

    /// <summary>
    /// Where potions may appear. The retry test expects spawner i to put its potion at entry i.
    /// </summary>
    static readonly Vector3[] PotionPoints = { new Vector3(5, 0, 3), new Vector3(-5, 0, 3), new Vector3(5, 0, -3), new Vector3(-5, 0, -3), new Vector3(0, 0, -9) };

    [Fact]
    public void Potions_AppearForBothHealTheWalkerAndShowMarkersWhenLow()
    {
        var s = Game();
        // Bob's clock at game start, used to wait until fixed times after it.
        float start = s["bob"].time;
        var at = In(s, "bob", Potions).Single();
        Assert.Contains(at, PotionPoints);
        Assert.Equal(at, In(s, "alice", Potions).Single());
        All(s, () => Pc("Mechanic").Health = 50);
        Play(s, "wait 0.1");
        // The low-health marker shows only in the world of the player who is low.
        Assert.Contains("Marker", Screen(s, "bob show HealthPotion(Clone)"));
        Assert.DoesNotContain("Marker", Screen(s, "alice show HealthPotion(Clone)"));
        Walk(s, "bob", at.x, at.z);
        // One potion heals 25, so 50 becomes 75, and both worlds show the healing number.
        Assert.All(Both, w => Assert.Equal(75, In(s, w, () => Pc("Mechanic").Health)));
        Assert.All(Both, w => Assert.Matches("FloatingHealing.* \"25\"", Screen(s, w + " show")));
        Assert.All(Both, w => Assert.Empty(In(s, w, Potions)));
        // Waits until 13.5 s after start, with no potion yet. By 14.5 s one has appeared at one of
        // the points, the same in both worlds.
        Play(s, $"wait {F(start + 13.5f - s["bob"].time)}");
        Assert.Empty(In(s, "bob", Potions));
        Play(s, "wait 1");
        var next = In(s, "bob", Potions).Single();
        Assert.Contains(next, PotionPoints);
        Assert.Equal(next, In(s, "alice", Potions).Single());
    }

    [Fact]
    public void Shop_StandingStillOpensOwnClassShopPricedByCoinsAndCloses()
    {
        var s = Game();
        Play(s, "bob touch 150 150; bob drag 150 50; wait 1.1");
        // Bob is still holding the drag after 1.1 s, so no shop opens until he releases.
        Assert.False(Shows(s, "bob", "MechanicShop"));
        Play(s, "bob release; wait 0.1");
        // Alice, starting at (2, 0), also reaches (0, 5.5).
        Walk(s, "alice", -2, 5.5f);
        var bob = Screen(s, "bob show Gumball");
        // With 0 coins the 20 price is red, and Bob sees only his own class's shop.
        Assert.Contains("Price \"20 $\" (red)", bob);
        Assert.DoesNotContain("DefenderShop", bob);
        Assert.DoesNotContain("BuyGlow", bob);
        // The joystick is off while the shop is open.
        Assert.Contains("no joystick", Screen(s, "bob touch 150 150"));
        // The Defender shop's price is 30.
        Assert.Contains("Price \"30 $\" (red)", Screen(s, "alice show DefenderShop"));
        Coins(s, "bob", 20);
        Play(s, "wait 0.1");
        bob = Screen(s, "bob show Gumball");
        // 20 coins meet the 20 price, so it turns green and glows.
        Assert.Contains("Price \"20 $\" (green)", bob);
        Assert.Contains("BuyGlow", bob);
        Play(s, "bob click CloseButton; wait 0.1");
        Assert.False(Shows(s, "bob", "MechanicShop"));
        Walk(s, "bob", 0, -1);
        // Walk would fail on "? no joystick", so reaching z 4.5 (±1) shows the joystick is back
        // after closing.
        Assert.Equal(4.5f, In(s, "bob", () => Me().transform.position.z), 1);
    }

    [Fact]
    public void WeaponUpgrade_WithCoinsStrengthensShotsOnceWithoutShowsNotice()
    {
        var s = Game();
        Walk(s, "alice", -2, 5.5f);
        Play(s, "alice click WeaponUpgrade");
        // With no coins the purchase shows NotEnoughMoney for about a second.
        Assert.True(Shows(s, "alice", "NotEnoughMoney"));
        Play(s, "wait 1.1");
        Assert.False(Shows(s, "alice", "NotEnoughMoney"));
        Assert.Equal(10f, In(s, "alice", () => Me().GetComponent<NetworkPlayerAttacks>().AttackDamage));
        Coins(s, "alice", 40);
        // 40 coins buy it: the shop closes and the counter shows 40 - 30 = 10 in both worlds.
        Play(s, "wait 0.1; alice click WeaponUpgrade; wait 0.2");
        Assert.False(Shows(s, "alice", "DefenderShop"));
        Assert.All(Both, w => Assert.Contains("\"[10]\"", Screen(s, w + " show Defender(Clone)")));
        Coins(s, "alice", 100);
        Play(s, "wait 0.1");
        // Once bought it is out of stock and shows no glow, even with 100 coins.
        Assert.True(In(s, "alice", () => GameObject.Find("OutOfStock") != null));
        Assert.False(Shows(s, "alice", "BuyGlow"));
        // Damage went from 10 to 25.
        Assert.Equal(25f, In(s, "alice", () => Me().GetComponent<NetworkPlayerAttacks>().AttackDamage));
        // Within 8 s a hit of 25 lands and is seen in Bob's world.
        Assert.True(Within(s, 8, () => Screen(s, "bob show").Contains("\"25\"")));
        Assert.True(Shows(s, "bob", "UpgradedBullet(Clone)") || Shows(s, "alice", "UpgradedBullet(Clone)"));
    }

    [Fact]
    public void TurretPlacement_PreviewFollowsSnappedAndStoppingPlacesForBoth()
    {
        var s = TurretBought();
        Play(s, "wait 0.1");
        Assert.Equal(80, In(s, "bob", () => Me().playerCoins));
        Assert.False(Shows(s, "bob", "MechanicShop"));
        Assert.Contains("ValidMark", Screen(s, "bob show Grid"));
        // The preview snaps to the cell at (1, 0, 3) and is green while valid.
        Assert.Equal(new Vector3(1, 0, 3), In(s, "bob", Cell));
        Assert.Equal(Color.green, In(s, "bob", Preview));
        Walk(s, "bob", 0, -2);
        // Stopping at z 3.5 places the turret on cell (1, 0, 1) in both worlds and removes the
        // preview.
        Assert.All(Both, w => Assert.Equal(new Vector3(1, 0, 1), In(s, w, () => Turret().transform.position)));
        Assert.DoesNotContain("Structure", Screen(s, "bob show Grid"));
        Play(s, "wait 0.9");
        Walk(s, "bob", 0, 2);
        // The next turret costs 30.
        Assert.Contains("Price \"30 $\"", Screen(s, "bob show TurretCard"));
        Play(s, "bob click TurretCard");
        Walk(s, "bob", 0, -2);
        Assert.All(Both, w => Assert.Equal(2, In(s, w, () => GameObject.FindGameObjectsWithTag("Turret").Length)));
    }

    [Fact]
    public void Turrets_ShootDecayBreakAndAreRepairedByMechanicForBoth()
    {
        var s = Game();
        // Bob walks from the origin to (-4, -6), a turret spot.
        Walk(s, "bob", -4, -6);
        Assert.True(Within(s, 8, () => In(s, "bob", () =>
        {
            var a = Turret().GetComponent<NetworkTurretAttacks>();
            // y is zeroed so only the flat heading is compared. With no selection the result does
            // not matter, because the check below fails anyway.
            var d = (a.Selection?.transform.position ?? Vector3.zero) - a.turretHead.transform.position;
            d.y = 0;
            // The turret must be locked on, with its head turned to within 10 degrees of the
            // target.
            return a.Selection != null && Quaternion.Angle(a.turretHead.transform.rotation, Quaternion.LookRotation(d)) < 10;
        })));
        // A 5 is the turret's hit (players hit for 10) unless by Bob, on the turret: an enemy's.
        Func<bool> turretHit = () => In(s, "bob", () => World.Current.ActiveObjects().Any(g =>
            g.name == "FloatingDamage(Clone)" && g.GetComponent<TMPro.TextMeshPro>().text == "5" && (g.transform.position - Turret().transform.position).magnitude > 1));
        Assert.True(Within(s, 4, turretHit));
        int health = In(s, "bob", () => Turret().Health);
        // Health moves within 2.2 s of the first reading.
        Assert.True(Within(s, 2.2f, () => In(s, "bob", () => Turret().Health) != health));
        health = In(s, "bob", () => Turret().Health);
        Play(s, "wait 1.8");
        Assert.Equal(health, In(s, "bob", () => Turret().Health));
        Play(s, "wait 0.3");
        // After a change, health holds for 1.8 s and is 10 lower by 2.1 s.
        Assert.Equal(health - 10, In(s, "bob", () => Turret().Health));
        In(s, "bob", () => Turret().Health = 0);
        Play(s, "wait 0.2");
        foreach (var w in Both)
        {
            // Zero health turns the turret Broken at 50, with smoke, in both worlds.
            Assert.Equal(("Broken", 50), In(s, w, () => (Turret().interactibleState, Turret().Health)));
            Assert.Contains("BrokenSmoke (playing)", Screen(s, w + " show Turret(Clone)"));
        }
        In(s, "bob", () => Turret().Health = 90);
        // From 90 it reaches Friendly within 2.2 s, at 100, with Bob standing by.
        Assert.True(Within(s, 2.2f, () => In(s, "bob", () => Turret().interactibleState) == "Friendly"));
        Assert.Equal(100, In(s, "bob", () => Turret().Health));
        Play(s, "wait 0.1");
        Assert.Equal(("Friendly", 100), In(s, "alice", () => (Turret().interactibleState, Turret().Health)));
    }

    [Fact]
    public void TurretSpot_MechanicMakesTurretAppearAndSpotVanishForBoth()
    {
        var s = Game();
        // Alice starts at x 2, so a walk of (-6, -6) lands her on the same spot (-4, -6) that Bob
        // reaches below.
        Walk(s, "alice", -6, -6);
        Play(s, "wait 0.3");
        Assert.All(Both, w => Assert.True(Shows(s, w, "TurretSpot")));
        // A Defender on the spot raises no turret.
        Assert.All(Both, w => Assert.False(Shows(s, w, "Turret(Clone)")));
        Walk(s, "bob", -4, -6);
        Play(s, "wait 0.3");
        Assert.All(Both, w => Assert.Equal(new Vector3(-4, 0, -6), In(s, w, () => Turret().transform.position)));
        // The Mechanic does: the turret stands at (-4, 0, -6) and the spot is gone in both worlds.
        Assert.All(Both, w => Assert.False(Shows(s, w, "TurretSpot")));
    }

    [Fact]
    public void Revive_DownedTeammateShowsNoticeAndBuyingBringsThemBackAtHalf()
    {
        var s = Game();
        All(s, () => Pc("Defender").Health = 0);
        Play(s, "wait 0.1");
        // Only the downed player's teammate sees the notice.
        Assert.True(Shows(s, "bob", "ReviveNotice"));
        Assert.False(Shows(s, "alice", "ReviveNotice"));
        Walk(s, "bob", 0, 5.5f);
        // The revive card comes first, with a red 20 price.
        Assert.Matches("ReviveCard\r?\n +Price \"20 \\$\" \\(red\\)", Screen(s, "bob show MechanicShop"));
        Play(s, "bob click ReviveCard; wait 0.1");
        Assert.True(Shows(s, "bob", "NotEnoughMoney"));
        Assert.All(Both, w => Assert.False(In(s, w, () => Pc("Defender").Alive)));
        Coins(s, "bob", 25);
        // With 25 coins the second click revives her at half health, 50, leaving 5 coins.
        Play(s, "wait 1; bob click ReviveCard; wait 0.1");
        Assert.All(Both, w => Assert.Equal((50, true), In(s, w, () => (Pc("Defender").Health, Pc("Defender").Alive))));
        Assert.Equal(5, In(s, "bob", () => Me().playerCoins));
        Assert.False(Shows(s, "bob", "MechanicShop"));
        Assert.False(Shows(s, "bob", "ReviveNotice"));
    }

    [Fact]
    public void Revive_OfTwoTeammatesTheDownedOneIsRevived_GameOverWaitsForAll()
    {
        // Three players share one room of size 3, and Bob creates it as the only Mechanic.
        var s = Start("alice", "bob", "carol");
        foreach (var w in new[] { "bob", "alice", "carol" })
            Play(s, $"{w} click LobbyButton; {w} type RoomSizeInput 3; {w} click {(w == "bob" ? "Mechanic" : "Defender")}Button; wait 0.2");
        Play(s, "wait 4");
        // The two teammates' ViewIDs, read in Bob's world, name the same players in every world.
        var mates = In(s, "bob", () => GameObject.FindGameObjectsWithTag("Player").Select(p => p.GetComponent<PhotonView>()).Where(v => !v.IsMine).Select(v => v.ViewID).ToArray());
        Func<int, PlayerController> pc = id => PhotonView.Find(id).GetComponent<PlayerController>();
        // Health is zeroed in all three worlds.
        void Down(params int[] ids) { foreach (var w in new[] { "alice", "bob", "carol" }) foreach (var id in ids) In(s, w, () => pc(id).Health = 0); }
        // The first teammate listed in Bob's world is downed, the last stands.
        Down(mates[0]);
        Play(s, "wait 0.1");
        Assert.True(Shows(s, "bob", "ReviveNotice"));
        Walk(s, "bob", 0, 5.5f);
        Coins(s, "bob", 20);
        Play(s, "wait 0.1; bob click ReviveCard; wait 0.1");
        // The revive costs 20: the downed teammate is back, the other is still alive, and Bob has
        // 0 coins.
        Assert.Equal((true, true, 0), In(s, "bob", () => (pc(mates[0]).Alive, pc(mates[1]).Alive, Me().playerCoins)));
        // Downing the other teammate and Bob leaves the revived one standing.
        Down(mates[1], In(s, "bob", () => Me().GetComponent<PhotonView>().ViewID));
        Play(s, "wait 0.1");
        // There is no game over while one player lives.
        Assert.False(Shows(s, "bob", "GameOver"));
    }

    [Fact]
    public void WeaponModel_ShowsTheWeaponOfItsIdWhileEnabled()
    {
        var s = Game();
        Assert.Matches("Model\r?\n +Wand\\(Clone\\)", Screen(s, "bob show Mechanic(Clone)"));
        Assert.Matches("Model\r?\n +AK47\\(Clone\\)", Screen(s, "bob show Defender(Clone)"));
        In(s, "bob", () => Me().GetComponentInChildren<WeaponManager>().WeaponEnabled = false);
        Play(s, "wait 0.1");
        // Line endings are normalized; no clone child line may remain under the player.
        Assert.DoesNotContain("(Clone)\n", Screen(s, "bob show Mechanic(Clone)").Replace("\r", ""));
        Do(s, "bob", () => { var m = Me().GetComponentInChildren<WeaponManager>(); m.WeaponID = 1; m.WeaponEnabled = true; });
        Play(s, "wait 0.1");
        // Weapon id 1 shows SawedOff, directly above the health bar.
        Assert.Matches("Model\r?\n +SawedOff\\(Clone\\)\r?\n +HealthBar", Screen(s, "bob show Mechanic(Clone)"));
    }

    [Fact]
    public void PotionRetry_TriesNextPointsReachesTheLastAndGivesUpWhenAllTaken()
    {
        var s = Game();
        var points = In(s, "bob", () => GameObject.Find("HealthSpawn").GetComponentsInChildren<PotionSpawner>());
        // Every spawner is marked as already holding a potion.
        foreach (var p in points) p.spawned = true;
        // Each time the pick is point 0 and only the point given is free (-1: none).
        foreach (var free in new[] { -1, 1, 4 })
        {
            var before = In(s, "bob", Potions);
            if (free >= 0) points[free].spawned = false;
            // The pick is point 0, which is taken, so a potion can appear only through a retry.
            NextPick(0);
            // 15 s covers one spawn interval, which falls between 13.5 and 14.5 s in the potion
            // test.
            Play(s, "wait 15");
            var after = In(s, "bob", Potions);
            // With -1 nothing is free and no potion appears. With 1 the next point gets one, and
            // with 4 the last point does.
            Assert.Equal(before.Length + (free < 0 ? 0 : 1), after.Length);
            Assert.Equal(after.Length, In(s, "alice", Potions).Length);
            // The new potion is at the freed point.
            if (free >= 0) Assert.Equal(before.Count(p => p == PotionPoints[free]) + 1, after.Count(p => p == PotionPoints[free]));
        }
    }

    [Fact]
    public void Healing_IsCappedAtStartingHealth()
    {
        var s = Game();
        var at = In(s, "bob", Potions).Single();
        All(s, () => Pc("Mechanic").Health = 90);
        Walk(s, "bob", at.x, at.z);
        // 90 + 25 stops at 100, and the floating number shows the 10 gained.
        Assert.All(Both, w => Assert.Equal(100, In(s, w, () => Pc("Mechanic").Health)));
        Assert.Matches("FloatingHealing.* \"10\"", Screen(s, "alice show"));
    }

    [Fact]
    public void TurretCard_PriceStepsThroughItsListThenStays()
    {
        var s = Game();
        Walk(s, "bob", 0, 5.5f);
        Coins(s, "bob", 200);
        // Bob pays 20, then 30, then 40, and the price stays at 40 after that.
        foreach (var (paid, next) in new[] { (20, 30), (30, 40), (40, 40) })
        {
            int before = In(s, "bob", () => Me().playerCoins);
            Play(s, "bob click TurretCard");
            Assert.Equal(before - paid, In(s, "bob", () => Me().playerCoins));
            // Walking down places the turret; after 2 s, walking back up reopens the shop.
            Walk(s, "bob", 0, -2);
            Play(s, "wait 2");
            Walk(s, "bob", 0, 2);
            Assert.Contains($"Price \"{next} $\"", Screen(s, "bob show TurretCard"));
        }
    }

    [Fact]
    public void Structure_IsInvalidOverAWallAndValidAgainAfterLeavingIt()
    {
        var s = TurretBought();
        // Bob goes from (0, 5.5) to (-7, 1). The cell under the preview, (-7, 0, -1), is over a
        // wall.
        Walk(s, "bob", -7, -4.5f);
        Play(s, "wait 0.2");
        Assert.Equal(new Vector3(-7, 0, -1), In(s, "bob", Cell));
        Assert.Contains("InvalidMark", Screen(s, "bob show Grid"));
        Assert.Equal(Color.red, In(s, "bob", Preview));
        // Stopping over an invalid cell places nothing.
        Assert.Null(In(s, "bob", Turret));
        Walk(s, "bob", 2, 0);
        // Two units to the right, the cell (-5, 0, -1) is valid, and the turret is placed there in
        // both worlds.
        Assert.All(Both, w => Assert.Equal(new Vector3(-5, 0, -1), In(s, w, () => Turret().transform.position)));
    }

    [Fact]
    public void Turret_BrokenWithoutMechanicDecaysAndIsDestroyedAtZero()
    {
        var s = Game();
        Walk(s, "bob", -4, -6);
        // Bob walks back to the origin, leaving the turret at (-4, -6) without a Mechanic.
        Walk(s, "bob", 4, 6);
        int health = In(s, "bob", () => Turret().Health);
        Assert.True(Within(s, 2.2f, () => In(s, "bob", () => Turret().Health) != health));
        In(s, "bob", () => Turret().Health = 0);
        Play(s, "wait 0.2");
        Assert.Equal(("Broken", 50), In(s, "bob", () => (Turret().interactibleState, Turret().Health)));
        // Without a Mechanic the broken turret loses 5 within 2.2 s, going from 50 to 45.
        Assert.True(Within(s, 2.2f, () => In(s, "bob", () => Turret().Health) == 45));
        In(s, "bob", () => Turret().Health = 5);
        // At 5 health it is gone from both worlds within 2.5 s.
        Assert.True(Within(s, 2.5f, () => In(s, "bob", Turret) == null && In(s, "alice", Turret) == null));
    }
}
