// The game's jobs as two players do them: start and leave, joystick, attack, enemies, waves, game
// over; then the rules they rest on (fire rate and locks, damage and healing, game over's two).
// Game() leaves about 4 s before the first wave comes.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Every test starts its own session through Game() or Game(bool). The helpers read or change one
/// world by running code inside it through In and Do, so a value read under a player's name comes
/// from that player's copy of the scene.
/// </summary>
public class GameTests : Players
{
    /// <summary>
    /// The two world names, walked wherever an assertion has to hold on both sides.
    /// </summary>
    static readonly string[] Both = { "alice", "bob" };
    /// <summary>
    /// Scene names of the two player objects. Game() has Alice click the Defender button and Bob
    /// the Mechanic button, so each becomes that class's clone.
    /// </summary>
    const string Alice = "Defender(Clone)", Bob = "Mechanic(Clone)";

    /// <summary>
    /// Finds by name in the current world. An absent object makes GameObject.Find return null and
    /// this line throw, so checks for absence call GameObject.Find directly.
    /// </summary>
    static T Get<T>(string name) => GameObject.Find(name).GetComponent<T>();
    /// <summary>
    /// A ViewID is the same in every world, so an id returned by Spawn reaches the matching copy of
    /// the enemy in either world.
    /// </summary>
    static Entity E(int id) => PhotonView.Find(id).GetComponent<Entity>();
    /// <summary>
    /// Matches names exactly, so spawned copies must be asked for with their "(Clone)" suffix.
    /// </summary>
    static int Count(string name) => World.Current.ActiveObjects().Count(g => g.name == name);
    /// <summary>
    /// Several floating numbers can be alive at once, so callers check membership in this list
    /// rather than a single value.
    /// </summary>
    static List<string> Texts(string name) => World.Current.ActiveObjects().Where(g => g.name == name).Select(g => g.GetComponent<TMPro.TextMeshPro>().text).ToList();
    /// <summary>
    /// Looked up again on each use, so it reads the wave manager of whichever world is current at
    /// that moment.
    /// </summary>
    static GameSetupView Waves => Get<GameSetupView>("WaveManager");

    /// <summary>The master, Bob, places a prefab (with that health, if given); its ViewID.</summary>
    static int Spawn(Session s, string prefab, float x, float z, int health = 0) => In(s, "bob", () =>
    {
        var e = PhotonNetwork.Instantiate("PhotonPrefabs/" + prefab, new Vector3(x, 0, z), Quaternion.identity);
        // Zero, the default, keeps the prefab's own starting health. The 1000 that several tests
        // pass keeps an enemy alive through many hits.
        if (health > 0) e.GetComponent<Entity>().StartingHealth = health;
        // Returned so that E can find this enemy in either world.
        return e.GetComponent<PhotonView>().ViewID;
    });

    /// <summary>Health 0 for these players in both worlds.</summary>
    static void Down(Session s, params string[] players)
    {
        // Written in each world in turn, not only the owner's, so both worlds already hold zero
        // when the next step runs.
        foreach (var w in Both) Do(s, w, () => { foreach (var p in players) Get<Entity>(p).Health = 0; });
    }

    /// <summary>Enemies by their nearest spawn point.</summary>
    static int[] AtSpawnPoints()
    {
        var points = Waves.enemySpawnPoints.path_objs;
        var n = new int[points.Count];
        foreach (var e in GameObject.FindGameObjectsWithTag("Enemy"))
        {
            // Picks the index of the spawn point with the smallest squared distance. OrderBy is
            // stable, so on a tie the lower index wins. An enemy nearest point 0 adds one to n[0],
            // giving the {1, 0, 0, 0} that wave 1 expects.
            n[Enumerable.Range(0, n.Length).OrderBy(i => (points[i].position - e.transform.position).sqrMagnitude).First()]++;
        }
        return n;
    }

    Session Game(bool joystickAlwaysOn)
    {
        // Without the setting this is exactly the shared Game(). The branch below repeats its
        // lobby steps with one change.
        if (!joystickAlwaysOn) return Game();
        var s = Start("alice", "bob");
        // Only Alice's world gets the setting, and it is set before either player enters the
        // lobby.
        In(s, "alice", () => Singleton<Settings>.Instance.Joystick_AlwaysOn = true);
        Play(s, "alice type NameInput Alice; bob type NameInput Bob; bob click LobbyButton; bob click MechanicButton; wait 0.1");
        // The four seconds cover the full-room countdown, which MenuTests sees switching scenes
        // between 2.5 and 3.5 seconds.
        Play(s, "alice click LobbyButton; alice click DefenderButton; wait 4");
        return s;
    }

    [Fact]
    public void GameStart_EachWorldShowsBothAsTheirClassAtTheirSpawnPoint_LeaveGoesToMenu()
    {
        var s = Game();
        foreach (var w in Both)
        {
            // [\s\S]* crosses line breaks, so this checks the order of position, name text and the
            // bracketed counter. The counter reads [0] here, and the death test later sees it
            // become [10].
            Assert.Matches(@"Mechanic\(Clone\) \(0\.00, 0\.00, 0\.00\)[\s\S]*Text ""Bob""[\s\S]*Text ""\[0\]""", Screen(s, w + " show " + Bob));
            Assert.Matches(@"Defender\(Clone\) \(2\.00, 0\.00, 0\.00\)[\s\S]*Text ""Alice""[\s\S]*Text ""\[0\]""", Screen(s, w + " show " + Alice));
            Assert.Equal("Mechanic", In(s, w, () => Get<PlayerController>(Bob).playerClass));
            Assert.Equal("Defender", In(s, w, () => Get<PlayerController>(Alice).playerClass));
        }
        // The game-over panel is switched on directly and in Alice's world only, so LeaveButton
        // can be clicked without downing anyone.
        Do(s, "alice", () => Waves.gameOverObject.SetActive(true));
        Play(s, "alice click LeaveButton; wait 0.5");
        // Scene index 0 is the menu; the room tests see the game at index 1.
        Assert.Equal(0, s["alice"].sceneIndex);
        Assert.Contains("LobbyButton", Screen(s, "alice show MainPanel"));
        // Leaving removes her player object from the other world too.
        Assert.Null(In(s, "bob", () => GameObject.Find(Alice)));
    }

    /// <summary>Always on, the background rests at (150, 150) and comes back there.</summary>
    [Theory, InlineData(false), InlineData(true)]
    public void Joystick_TouchDragReleaseMovesThePlayer_BackgroundShowsUnderTheFinger(bool alwaysOn)
    {
        var s = Game(alwaysOn);
        // A regex with no hit gives an empty Value, which is what a hidden background yields.
        string Background() => Regex.Match(Screen(s, "alice show Joystick"), @"Background at \S+ \S+").Value;
        var rest = Background();
        // When always on, the joystick rests visible at (150, 150); otherwise it stays hidden
        // until touched.
        Assert.Equal(alwaysOn ? "Background at (150.00, 150.00)" : "", rest);
        Play(s, "alice touch 300 200");
        Assert.Equal("Background at (300.00, 200.00)", Background());
        // A 100-pixel drag to the right for one second moves the player toward negative x at about
        // 5 units a second. That takes the Defender from x 2 to about -3, hence the range -3.1 to
        // -2.7 in both worlds.
        Play(s, "alice drag 400 200; wait 1; alice release; wait 0.2");
        foreach (var w in Both) Assert.InRange(In(s, w, () => GameObject.Find(Alice).transform.position.x), -3.1f, -2.7f);
        // After release the background is back where it rested, or hidden again.
        Assert.Equal(rest, Background());
    }

    [Fact]
    public void PlayerAttack_StillPlayerLocksNearestTurnsAndShootsIt_MovingDropsTheLock()
    {
        var s = Game();
        Spawn(s, "Enemy", -6, -10);
        // Distances from Alice at (2, 0) are about 12.8 to (-6, -10), 8 to (2, -8) and 11.7 to (8,
        // -10), so this middle enemy is the nearest.
        int near = Spawn(s, "Enemy", 2, -8);
        Spawn(s, "Enemy", 8, -10);
        Play(s, "wait 0.3");
        var attack = In(s, "alice", () => Get<NetworkPlayerAttacks>(Alice));
        Do(s, "alice", () =>
        {
            Assert.Equal(near, attack.Selection.GetComponent<PhotonView>().ViewID);
            Assert.True(attack.Crosshair.activeSelf);
            // The crosshair sits at the locked target's z.
            Assert.Equal(attack.Selection.transform.position.z, attack.Crosshair.transform.position.z);
        });
        Play(s, "wait 0.6");
        // Single fails if Alice owns no bullet, or more than one, at this point.
        var bullet = In(s, "alice", () => World.Current.ActiveObjects().Single(g => g.name == "Bullet(Clone)" && g.GetComponent<PhotonView>().IsMine).GetComponent<PhotonView>().ViewID);
        // Reads the bullet's target in the master's world, so the lock has to reach the other
        // world.
        Assert.Equal(near, In(s, "bob", () => PhotonView.Find(bullet).GetComponent<ProjectileFollowView>().TargetViewID));
        Play(s, "wait 0.4");
        foreach (var w in Both)
        {
            Do(s, w, () =>
            {
                // The offline test takes 7 from the prefab's 40 and leaves 33, so a value below 40
                // means at least one hit landed.
                Assert.True(E(near).Health < 40);
                Assert.Contains("10", Texts("FloatingDamage(Clone)"));
            });
        }
        Do(s, "alice", () =>
        {
            var toEnemy = (E(near).transform.position - GameObject.Find(Alice).transform.position).normalized;
            // A dot product above 0.99 means the model faces the enemy to within about 8 degrees.
            Assert.True(Vector3.Dot(toEnemy, attack.GetComponent<Entity>().Model.transform.forward) > 0.99f);
        });
        // Dragging 100 px moves Alice, and moving must clear both the lock and the crosshair.
        Play(s, "alice touch 150 150; alice drag 250 150; wait 0.1");
        Assert.Null(attack.Selection);
        Assert.False(attack.Crosshair.activeSelf);
    }

    [Fact]
    public void PlayerAttacks_OfflineFormDealsTheDamageAtOnceWithNoBullet()
    {
        var s = Game();
        int id = Spawn(s, "Enemy", 0, -6);
        Do(s, "bob", () =>
        {
            var player = GameObject.Find(Bob);
            var online = player.GetComponent<NetworkPlayerAttacks>();
            // Disabled first because Destroy only takes effect at the end of the frame, and until
            // then the networked component could still run.
            online.enabled = false;
            Object.Destroy(online);
            var attack = player.AddComponent<PlayerAttacks>();
            attack.EnableCrosshair = true;
            attack.AttackDamage = 7;
            attack.FireRate = 4;
        });
        Play(s, "wait 0.4");
        Do(s, "bob", () =>
        {
            // One hit of 7 on the prefab's 40 leaves 33, with no bullet object in between.
            Assert.Equal(33, E(id).Health);
            Assert.Equal(0, Count("Bullet(Clone)"));
            Assert.Contains("7", Texts("FloatingDamage(Clone)"));
        });
    }

    /// <summary>
    /// An Enemy hits for 5 (100 down to 95); a SmallEnemy hits for 2 (100 down to 98).
    /// </summary>
    [Theory, InlineData("Enemy", 95), InlineData("SmallEnemy", 98)]
    public void Enemies_ChaseTheNearestPlayerAndHitItInRange(string prefab, int health)
    {
        var s = Game();
        // Spawned at (6, 0), it is 4 units from Alice at (2, 0) and 6 from Bob at the origin, so
        // it chases Alice.
        int id = Spawn(s, prefab, 6, 0, 1000);
        Play(s, "wait 1.5");
        Do(s, "bob", () =>
        {
            // It halts between 1.4 and 1.5 units short of her.
            Assert.InRange(Vector3.Distance(E(id).transform.position, GameObject.Find(Alice).transform.position), 1.4f, 1.5f);
            // Bob, not chased, is still untouched in his own world.
            Assert.Equal(100, Get<Entity>(Bob).Health);
        });
        // A player's health is decided in that player's own world, where the enemy, never moving
        // there, first waits a full fire interval in range.
        Play(s, "wait 1.1");
        Assert.Equal(health, In(s, "alice", () => Get<Entity>(Alice).Health));
    }

    [Fact]
    public void Enemies_AtZeroHealthDieWithSmokeCoinsDespawnAndSplitInTwo()
    {
        var s = Game();
        int id = Spawn(s, "Enemy", 0, -8);
        Play(s, "wait 0.1");
        // Zeroing health in the master's world is what starts the death.
        In(s, "bob", () => E(id).Health = 0);
        Play(s, "wait 0.04");
        var x = In(s, "bob", () => World.Current.ActiveObjects().Where(g => g.name == "SmallEnemy(Clone)").Select(g => Mathf.RoundToInt(g.transform.position.x)).OrderBy(v => v).ToArray());
        // The two halves appear one unit to either side of the dead enemy's x of 0.
        Assert.Equal(new[] { -1, 1 }, x);
        Play(s, "wait 0.3");
        foreach (var w in Both)
        {
            Assert.Contains("(playing)", Screen(s, w + " show Smoke(Clone)"));
            // Each player's counter goes from [0] to [10] after the kill.
            Assert.Contains("Text \"[10]\"", Screen(s, w + " show " + Alice));
            Assert.Contains("Text \"[10]\"", Screen(s, w + " show " + Bob));
            Assert.Equal(0, In(s, w, () => Count("Enemy(Clone)")));
            Assert.Equal(2, In(s, w, () => Count("SmallEnemy(Clone)")));
        }
    }

    [Fact]
    public void Waves_NextWaveBarFillsThenWaveOneComesOnBothWorlds()
    {
        var s = Game();
        float Bar() => In(s, "alice", () => Get<Slider>("NextWaveBar").value);
        var first = Bar();
        Play(s, "wait 2");
        // The assertion allows 0.35 to 0.45 over two seconds, so the bar fills at about 0.2 a
        // second.
        Assert.InRange(Bar() - first, 0.35f, 0.45f);
        Play(s, "wait 2.2");
        // 4.2 s after Game() returns, wave 1 has one enemy at spawn point 0 and the bar is gone.
        Wave(s, 1, false, 1, 0, 0, 0);
    }

    /// <summary>Both worlds show wave n, the bar or not, and these enemies by spawn point.</summary>
    void Wave(Session s, int n, bool bar, params int[] enemies)
    {
        foreach (var w in Both)
        {
            var hud = Screen(s, w + " show HUD");
            Assert.Contains($"WaveCounter \"{n}\"", hud);
            Assert.Contains($"WaveNumber \"{n}\"", hud);
            // true means the HUD still lists NextWaveBar.
            Assert.Equal(bar, hud.Contains("NextWaveBar"));
            Assert.Equal(enemies, In(s, w, AtSpawnPoints));
        }
    }

    [Fact]
    public void Waves_StartTriggerStartsWaveNAtOnceWithNEnemiesRoundTheSpawnPoints_HighScoreKept()
    {
        var s = Game();
        // The wave count is set in the master's world only.
        In(s, "bob", () => Waves.currentWave = 4);
        // Bob walks down for one second, onto the trigger that starts the next wave.
        Play(s, "bob touch 150 150; bob drag 150 250; wait 1; bob release; wait 0.2");
        // Wave 5 brings five enemies: two at point 0 and one at each other point. The bar shows
        // again for the wave after.
        Wave(s, 5, true, 2, 1, 1, 1);
        // Both worlds keep 4, the count set before the trigger, not the 5 it started.
        Assert.All(Both, w => Assert.Equal(4, In(s, w, () => PlayerPrefs.GetInt("Highscore"))));
    }

    [Fact]
    public void GameOver_BothDownShowsTheWavesOnEachWorldAndStopsTheJoysticks()
    {
        var s = Game();
        In(s, "bob", () => Waves.currentWave = 3);
        Play(s, "wait 0.2");
        Down(s, Alice, Bob);
        Play(s, "wait 0.1");
        foreach (var w in Both)
        {
            Assert.Contains("GameOverText \"3 waves\"", Screen(s, w + " show GameOver"));
            // After game over, a touch is answered with the console's "? no joystick".
            Assert.Contains("? no joystick", Screen(s, w + " touch 150 150"));
        }
    }

    [Fact]
    public void PlayerHealth_HitsInTheOwnersWorldShowInTheOther_ThenGameOverComesOnBoth()
    {
        var s = Game();
        // Damage is taken in Alice's own world, and Bob's world shows 70/100 after 0.1 s.
        Do(s, "alice", () => Get<Entity>(Alice).ReceiveDamage(30));
        Play(s, "wait 0.1");
        Assert.Contains("HealthBar 70/100", Screen(s, "bob show " + Alice));
        // Each player is zeroed only in his own world, yet game over reaches both.
        Do(s, "alice", () => Get<Entity>(Alice).Health = 0);
        Do(s, "bob", () => Get<Entity>(Bob).Health = 0);
        Play(s, "wait 0.2");
        foreach (var w in Both) Assert.Contains("LeaveButton", Screen(s, w + " show GameOver"));
    }

    [Fact]
    public void Attack_NoShotWhileMoving_FirstOnTheTickAfterStopping_ThenEveryLimitPlusATick()
    {
        var s = Game();
        Spawn(s, "Enemy", 2, -10, 1000);
        var seen = new HashSet<int>();
        var shots = new List<int>();
        // Each step waits 0.02 s, and counts as a shot if any bullet id Alice owns is new. Any
        // stops at the first new id, so a second new bullet in the same step is added on a later
        // step.
        void Frames(int from, int to)
        {
            for (int f = from; f < to; f++)
            {
                s.Wait(0.02f);
                var ids = In(s, "alice", () => World.Current.ActiveObjects().Where(g => g.name == "Bullet(Clone)" && g.GetComponent<PhotonView>().IsMine).Select(g => g.GetComponent<PhotonView>().ViewID).ToList());
                if (ids.Any(seen.Add)) shots.Add(f);
            }
        }
        Play(s, "wait 0.3; alice touch 150 150; alice drag 250 150");
        // While Alice holds the drag, 25 steps must pass with no new bullet.
        Frames(-25, 0);
        Play(s, "alice release");
        Frames(1, 40);
        // The first shot comes on step 3 after release and the next on step 29. That is 26 steps
        // of 0.02 s, or 0.52 s apart.
        Assert.Equal(new[] { 3, 29 }, shots);
    }

    [Fact]
    public void Attack_DeadTargetIsDroppedAndTheNearestLivingOneLocked()
    {
        var s = Game();
        int id = Spawn(s, "Enemy", 6, 0, 1000);
        Play(s, "wait 0.5");
        // The enemy at (6, 0) picks Alice, 4 units off, over Bob, 6 off.
        Assert.Equal(Alice, In(s, "bob", () => E(id).GetComponent<Attack>().Selection.name));
        Down(s, Alice);
        Play(s, "wait 2.2");
        Do(s, "bob", () =>
        {
            // With Alice dead it takes the nearest living player. It walks to 1.4 to 1.5 units
            // from Bob at the origin, then hits him.
            Assert.Equal(Bob, E(id).GetComponent<Attack>().Selection.name);
            Assert.InRange(E(id).transform.position.x, 1.4f, 1.5f);
            Assert.True(Get<Entity>(Bob).Health < 100);
        });
    }

    [Fact]
    public void Entity_DamageRoundsHalvesToEven_HealingCapsAtStartingHealth()
    {
        var s = Game();
        int id = Spawn(s, "Enemy", -3, 0, 1000);
        // 2.5 is exactly halfway, so rounding half to even makes each hit 2.
        In(s, "bob", () => E(id).GetComponent<Attack>().AttackDamage = 2.5f);
        Play(s, "wait 1.2");
        Do(s, "bob", () =>
        {
            var bob = Get<PlayerController>(Bob);
            // One hit of 2.5 rounds to 2, so 100 becomes 98.
            Assert.Equal(98, bob.Health);
            // The floating number shows the unrounded 2.5.
            Assert.Contains("2.5", Texts("FloatingDamage(Clone)"));
            bob.HealPlayer(25);
            Assert.Equal(100, bob.Health);
            // Healing 25 from 98 stops at the starting 100, and the floating number shows the 2
            // actually gained.
            Assert.Equal(new[] { "2" }, Texts("FloatingHealing(Clone)"));
        });
    }

    [Fact]
    public void GameOver_NeedsBothPlayersDown()
    {
        var s = Game();
        Down(s, Alice);
        // Play fails on any "? " answer, so Bob's touch passing shows his joystick still works.
        Play(s, "wait 0.1; bob touch 150 150");
        Assert.False(In(s, "alice", () => Get<Entity>(Alice).Alive));
        // No GameOver object exists in either world while Bob stands.
        foreach (var w in Both) Assert.Contains("nothing named GameOver", Screen(s, w + " show GameOver"));
    }
}
