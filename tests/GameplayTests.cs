/*
 * Runs gameplay through simulated input and checks the outcome. Each test starts the level,
 * presses or holds keys through Host, advances time with Host.Run or single Host.Step calls, and
 * then asserts on positions, velocities, UI text and component flags. The static helpers wrap
 * repeated lookups, so each assertion reads live state after the preceding run. Drive chains the
 * walk to the kart, the repair, the start of the race and the countdown, so the kart tests begin
 * with a kart that can be driven. Most tests end by requiring Host.Errors to be empty, so any
 * error logged during the run fails them.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

public class GameplayTests : Play
{
    /// <summary>
    /// Keys play different roles on foot and in the kart. On foot, Jump jumps, E answers the
    /// 'Attack' prompts and Q starts a ground pound. In the kart, Jump thrusts, E reverses and D
    /// steers.
    /// </summary>
    const KeyCode W = KeyCode.W, S = KeyCode.S, D = KeyCode.D, E = KeyCode.E, Q = KeyCode.Q, Jump = KeyCode.Space, Left = KeyCode.LeftArrow;

    /// <summary>
    /// Counts the frames in which collided is set. A count of exactly one means the flag pulses for
    /// a single frame when contact begins.
    /// </summary>
    class Probe : MonoBehaviour { public int pulses; void Update() { if (GetComponent<TriggerParent>().collided) pulses++; } }

    static Rigidbody Rb(Component c) => c.GetComponent<Rigidbody>();
    static Vector3 Pos => Player.transform.position;
    static GameObject Find(string n) => GameObject.Find(n);
    static string Prompt => Panel("activationPrompt").GetComponent<TextMeshProUGUI>().text;
    static float Yaw => Kart.transform.eulerAngles.y;
    /// <summary>
    /// Signed speed along the kart's facing. For example, a velocity of (0,0,-20) with forward
    /// (0,0,1) gives -20, which means the kart is reversing.
    /// </summary>
    static float Fwd => Vector3.Dot(Rb(Kart).velocity, Kart.transform.forward);
    /// <summary>
    /// Horizontal speed only, so jumping or falling doesn't count. For example, a velocity of
    /// (3,5,4) gives 5.
    /// </summary>
    static float Speed => Vector3.ProjectOnPlane(Rb(Kart).velocity, Vector3.up).magnitude;
    static bool GatesOpen => Game.raceGateLeft.GetComponent<Animator>().GetBool("Open") && Game.raceGateRight.GetComponent<Animator>().GetBool("Open");
    /// <summary>
    /// Looks up raceCrystal by its string name, so renaming that member breaks this helper only
    /// when a test runs.
    /// </summary>
    static bool Crystal => Field<GameObject>(Game, "raceCrystal").activeSelf;

    /// <summary>
    /// With then at 0, the next assertion sees the state right after the press.
    /// </summary>
    static void Press(KeyCode k, float then = 0) { Host.Press(k); Host.Run(then); }
    /// <summary>Turns the camera a quarter (arrow key), then walks away from it.</summary>
    static void Walk(float s, KeyCode turn) { Hold(0.63f, turn); Hold(s, W); }
    /// <summary>
    /// The field name is a string, so after a rename GetField returns null and SetValue throws a
    /// NullReferenceException.
    /// </summary>
    static void DebugKeys(bool on) => typeof(KartInput).GetField("allowDebugInputs", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Kart.GetComponent<KartInput>(), on);
    /// <summary>Walks into the kart trigger, fixes the kart, starts the race and waits for the countdown.</summary>
    static void Drive() { StartGame(); Hold(3.3f, W); Press(E, 3.2f); Press(E, 4.5f); }

    [Fact]
    public void PlayerWalksJumpsGlidesPounds()
    {
        StartGame();
        var rb = Rb(Player);
        // Half a second of W should carry the player to about z 4. The camera must trail at least
        // 7 units behind.
        Hold(0.5f, W);
        Assert.InRange(Pos.z, 3.5f, 4.5f);
        Assert.InRange(Camera.main.transform.position.z, -6, Pos.z - 7);
        Press(Jump, 0.5f);
        Assert.True(Pos.y > 3);
        // A second Jump in the air must not give a strong upward push here.
        // FlyingPowerupJumpsInAirThenRespawns checks the opposite case, where the push exceeds 8.
        Press(Jump);
        Assert.True(rb.velocity.y < 5);
        // Holding LeftShift glides: after a second the player is still above 2 and falls no faster
        // than about 2 per second. The extra 0.01 allows for float error.
        Hold(1, KeyCode.LeftShift);
        Assert.True(Pos.y > 2 && rb.velocity.y >= -2.01f);
        Press(Q);
        Assert.True(Player.groundPounding && rb.velocity.y < -20);
        // The pound ends on landing within 0.3 s. The height is compared to one decimal place, so
        // y must round to 1.0.
        Host.Run(0.3f);
        Assert.False(Player.groundPounding);
        Assert.Equal(1, Pos.y, 1);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void KartRepairThenCountdownThenDriving()
    {
        StartGame();
        // With the part missing, the first approach gives the broken prompt. The part is granted
        // afterwards.
        Game.hasKartPart = false;
        Hold(3.3f, W);
        Assert.Equal("The Kart appears to be broken", Prompt);
        Press(E, 3.5f);
        Renderer body = Kart.kartRenderers[0];
        Assert.Equal("KartDirty", body.sharedMaterial.name);
        Game.hasKartPart = true;
        // Stepping back and then forward leaves and re-enters the kart trigger, so the prompt is
        // shown again with the part in hand.
        Hold(0.5f, S);
        Hold(0.5f, W);
        Assert.Equal("Press 'Attack' to fix the Kart", Prompt);
        Press(E);
        // Control is taken away during the repair. After 3.1 s the body material has become
        // KartFixed.
        Assert.True(Player.disableControl);
        Host.Run(3.1f);
        Assert.Equal("KartFixed", body.sharedMaterial.name);
        Assert.Equal("Press 'Attack' to drive the Kart", Prompt);
        Press(E, 1.1f);
        // The countdown shows 3, 2 and 1 one second apart, then GO.
        foreach (string n in new[] { "3", "2", "1" })
        {
            Assert.Equal(n, Text("raceCountdown"));
            Host.Run(1);
        }
        Assert.Equal("GO", Text("raceCountdown"));
        Press(Jump);
        // Q in the kart turns driving off briefly, then puts the kart back at KartStart facing yaw
        // 0, even though Jump was just pressed.
        Press(Q, 0.1f);
        Assert.False(Kart.canDrive);
        Host.Run(0.2f);
        Assert.True(Kart.canDrive);
        Assert.Equal(Level.KartStart, Kart.transform.position);
        Assert.Equal(0, Yaw, 1);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void KartThrustReverseSteerAndDebugKeys()
    {
        Drive();
        // With debug inputs off, Q must leave the yaw at 0.
        DebugKeys(false);
        Press(Q, 0.2f);
        Assert.Equal(0, Yaw, 1);
        Hold(1, Jump);
        Assert.True(Fwd > 15);
        Assert.Equal(0, Yaw, 1);
        // Adding D to the thrust for half a second turns the kart by between 10 and 90 degrees.
        Hold(0.5f, Jump, D);
        Assert.InRange(Yaw, 10, 90);
        // E held long enough first stops the kart and then reverses it past -15.
        Hold(1.5f, E);
        Assert.True(Fwd < -15);
        // With debug inputs on, holding Jump lifts the kart above 1.5 within 0.3 s. Jump stays
        // held for the rest of the test.
        DebugKeys(true);
        Host.Hold(Jump);
        Host.Run(0.3f);
        Assert.True(Kart.transform.position.y > 1.5f);
        // LeftShift then raises the horizontal speed above 22, S brakes it below 11, and E tilts
        // the kart more than 5 degrees in 0.1 s.
        Press(KeyCode.LeftShift, 1.7f);
        Assert.True(Speed > 22);
        Press(S, 1);
        Assert.True(Speed < 11);
        Quaternion r = Kart.transform.rotation;
        Press(E, 0.1f);
        Assert.True(Quaternion.Angle(r, Kart.transform.rotation) > 5);
        // Q brings the kart to a near stop.
        Press(Q, 0.2f);
        Assert.True(Speed < 0.1f);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void RaceUnderTimeCountsLapsAndSpawnsCrystal()
    {
        Drive();
        // After 4.2 s of thrust and D, lap 2 has begun. (2, 0) means lap 2 with the next
        // checkpoint index back at 0.
        Hold(4.2f, Jump, D);
        Assert.Equal((2, 0), (Game.currentLap, Game.nextCheckpoint));
        Assert.Equal("Lap: 2 / 2", Text("raceLapCounter"));
        // 3.8 s more completes both laps within the default time to beat. The result panel and the
        // crystal appear by 0.6 s after raceStarted turns false.
        Hold(3.8f, Jump, D);
        Assert.False(Game.raceStarted);
        Host.Run(0.6f);
        Assert.True(Panel("raceFinished").activeSelf && Crystal);
        Assert.False(Panel("raceFinishedSlow").activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void RaceOverTimeFailsAndPlayerLeavesKart()
    {
        Drive();
        // With the time to beat cut to 5 s, an 8 s race is slow. LastSFX holds the clip from the
        // latest PlaySFX call, so it must be the failed jingle.
        Game.raceTimeToBeat = 5;
        Hold(8, Jump, D);
        Host.Run(0.6f);
        Assert.True(Panel("raceFinishedSlow").activeSelf);
        Assert.Equal("FailedJingle", SoundManager.LastSFX.name);
        Assert.False(Crystal);
        // Four seconds later the player stands at the kart's exit point, control is back and the
        // in-kart model is hidden.
        Host.Run(4);
        Assert.True(Vector3.Distance(Kart.exitTransform.position, Pos) < 0.1f);
        Assert.False(Player.disableControl || Kart.playerModel.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void CheckpointOutOfOrderDoesNothing()
    {
        Drive();
        DebugKeys(false);
        // Forward thrust and then a long reverse carry the kart back through a checkpoint the
        // wrong way. Ending near z 27 to 37, the lap and next checkpoint must still read (1, 0).
        Hold(1, Jump);
        Hold(2.5f, E);
        Assert.InRange(Kart.transform.position.z, 27, 37);
        Assert.Equal((1, 0), (Game.currentLap, Game.nextCheckpoint));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void KartPickupsLiftSlowAndWiggleThenReturn()
    {
        Drive();
        // Three laps keep the race from finishing while the kart circles past both pickups for
        // over 12 s.
        Game.totalLaps = 3;
        var jump = Find("JumpItem").GetComponent<Renderer>();
        var oil = Find("OilSlickItem").GetComponent<Renderer>();
        // Jump stays held, so the kart keeps thrusting while D steers.
        Host.Hold(Jump);
        Hold(3.1f, D);
        Assert.False(jump.enabled);
        Assert.True(Kart.transform.position.y > 1);
        Hold(4, D);
        Quaternion r = Kart.transform.rotation;
        float turn = 0;
        // Thirty single frames keep the largest angle away from the starting pose, so a wiggle
        // that swings back is still caught.
        for (int i = 0; i < 30; i++) { Host.Step(); turn = Mathf.Max(turn, Quaternion.Angle(r, Kart.transform.rotation)); }
        Assert.True(!oil.enabled && Speed < 10 && turn > 10);
        // Five more seconds bring both pickups' renderers back.
        Host.Run(5);
        Assert.True(jump.enabled && oil.enabled);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void GateSwitchOpensOnlyUnderPoundAndOnce()
    {
        StartGame();
        Hold(1, W);
        // Standing on the switch does nothing. The gates must stay shut and control must remain
        // with the player.
        Host.Run(2);
        Assert.False(GatesOpen || Player.disableControl);
        // A pound on the switch opens both gates and takes control away while they move.
        Press(Jump, 0.4f);
        Press(Q, 2);
        Assert.True(GatesOpen && Player.disableControl);
        Host.Run(3);
        Assert.False(Player.disableControl);
        // A second pound no longer takes control, so the switch acts only once.
        Press(Jump, 0.4f);
        Press(Q, 0.3f);
        Assert.False(Player.disableControl);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void PoundHurtsEnemyAndBreaksBreakable()
    {
        StartGame();
        GameObject enemy = Get("Enemy"), breakable = Get("Breakable");
        // Backing up for 0.75 s and pounding leaves the enemy at 1 health and flashing, knocked
        // more than 1 unit along -x. The breakable is left hidden at 0 health.
        Hold(0.75f, S);
        Press(Jump, 0.4f);
        Press(Q, 0.3f);
        var h = enemy.GetComponent<Health>();
        Assert.True(h.currentHealth == 1 && h.flashing);
        Assert.True(enemy.transform.position.x < Level.EnemyPos.x - 1);
        Assert.False(breakable.activeSelf);
        Assert.Equal(0, breakable.GetComponent<Health>().currentHealth);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void HazardHurtsPushesFlashesAndKills()
    {
        StartGame();
        var h = Player.GetComponent<Health>();
        // Walking right into the hazard takes the health from 3 to 2 and throws the player up and
        // back along -x.
        Hold(1.4f, D);
        Assert.Equal(2, h.currentHealth);
        Assert.True(Rb(Player).velocity.y > 4 && Rb(Player).velocity.x < -10);
        // Places the player 1.6 units left of the hazard and walks into it for 0.2 s.
        void Touch() { Player.transform.position = Level.HazardPos + Vector3.left * 1.6f; Hold(0.2f, D); }
        // A touch right after a hit does no damage. After waiting 1 s and then 1.2 s, each touch
        // costs one more point.
        Touch();
        Assert.Equal(2, h.currentHealth);
        Host.Run(1);
        Touch();
        Assert.Equal(1, h.currentHealth);
        Host.Run(1.2f);
        Touch();
        Assert.Equal(0, h.currentHealth);
        // At 0 health, control is off and the player is hidden. Two seconds later the player is
        // back at PlayerStart with 3 health.
        Assert.True(Player.disableControl && !Player.GetComponent<Renderer>().enabled);
        Host.Run(2);
        Assert.Equal(Level.PlayerStart, Pos);
        Assert.True(h.currentHealth == 3 && !Player.disableControl && Player.GetComponent<Renderer>().enabled);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void FlyingPowerupJumpsInAirThenRespawns()
    {
        StartGame();
        var pu = Find("Powerup_Flying");
        var r = pu.GetComponent<Renderer>();
        // Walking right collects the powerup, which hides both its renderer and its light.
        Hold(0.8f, D);
        Assert.False(r.enabled || pu.GetComponentInChildren<Light>().enabled);
        Press(Jump, 0.5f);
        // With the powerup, a second Jump in the air pushes up faster than 8.
        Press(Jump);
        Assert.True(Rb(Player).velocity.y > 8);
        // The powerup is still hidden about 19.5 s after the jump began and is shown again a
        // second later.
        Host.Run(19);
        Assert.False(r.enabled);
        Host.Run(1);
        Assert.True(r.enabled);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void LauncherFiresTowardIslandAndReturnsControl()
    {
        StartGame();
        // Walking left reaches the launcher. Setting yaw 90 before firing fixes the launch heading
        // that the next assertion checks.
        Walk(2.7f, Left);
        Assert.Equal("Press 'Attack' to fire off", Prompt);
        Player.transform.rotation = Quaternion.Euler(0, 90, 0);
        Press(E, 0.3f);
        Vector3 v = Rb(Player).velocity;
        // The launch must go along -x faster than 90, with under 1 of drift along z.
        Assert.True(v.x < -90 && Mathf.Abs(v.z) < 1);
        // Control stays off through the flight, with x past -150 at 9.6 s, and returns 0.6 s
        // later.
        Host.Run(9.6f);
        Assert.True(Player.disableControl && Pos.x < -150);
        Host.Run(0.6f);
        Assert.False(Player.disableControl);
        Host.Run(0.5f);
        Assert.True(Rb(Player).velocity.y < -3); // gravity is back: the player falls
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void GoalLiftsLoadsAfterDelayAndLeavingResets()
    {
        StartGame();
        // Keeps this PlayerMove reference across the level load. Once destroyed, a Unity object
        // converts to false, which Assert.False(p) detects.
        PlayerMove p = Player;
        Hold(2, S);
        Host.Run(1.5f);
        Host.Press(Jump);
        float top = 0;
        // 75 single steps track the highest point, so the lift's peak above 5.6 isn't missed
        // between checks.
        for (int i = 0; i < 75; i++) { Host.Step(); top = Mathf.Max(top, Pos.y); }
        Assert.True(top > 5.6f);
        // The load waits: the player still exists 1.5 s later and is gone a second after that,
        // with the title showing.
        Host.Run(1.5f);
        Assert.True(p);
        Host.Run(1);
        Assert.False(p);
        Assert.True(Game.showingTitle);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AmbientZonesFadeInAndOut()
    {
        StartGame();
        Walk(0.8f, Left);
        // The fade is gradual. After 1 s the intensity lies strictly between 0.3 and 1, and after
        // 2.2 s it has settled at 0.3 to two decimal places.
        Host.Run(1);
        Assert.InRange(RenderSettings.ambientIntensity, 0.31f, 0.99f);
        Host.Run(1.2f);
        Assert.Equal(0.3f, RenderSettings.ambientIntensity, 2);
        // Walking back out restores the intensity to 1.
        Hold(1.2f, S);
        Host.Run(2.1f);
        Assert.Equal(1, RenderSettings.ambientIntensity, 2);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TriggerParentPulseCollidingAndHitObject()
    {
        StartGame();
        var tp = Find("TriggerParent").GetComponent<TriggerParent>();
        var probe = tp.gameObject.AddComponent<Probe>();
        // On entry, colliding and hitObject are set. collided is already false again, but Probe
        // counted exactly one frame with it set.
        Walk(1.9f, Left);
        Assert.True(tp.colliding && !tp.collided && tp.hitObject == Player.gameObject);
        Assert.Equal(1, probe.pulses);
        // After walking out, colliding clears while hitObject still names the last object.
        Hold(1.5f, W);
        Assert.False(tp.colliding);
        Assert.Equal(Player.gameObject, tp.hitObject);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void CameraLayerCullDistances()
    {
        // Distances are indexed by layer number. A 0, as on layer 0, makes that layer use the
        // camera's far clip plane.
        float[] d = Camera.main.layerCullDistances;
        Assert.Equal((250f, 100f, 200f, 200f, 0f), (d[9], d[13], d[14], d[15], d[0]));
    }

    [Fact]
    public void ScreenshotOnlyWithDebugFunctions()
    {
        string dir = Host.ProjectFolder + "/screenshots";
        // F8 writes exactly one png. The folder is then deleted, so the second half can check that
        // it is never created.
        Host.Press(KeyCode.F8);
        Assert.Single(Directory.GetFiles(dir, "*.png"));
        Directory.Delete(dir, true);
        // Rebuilds level 0 with debug functions off on CameraFollow, then steps once before
        // pressing F8.
        Host.RegisterLevel(0, () => { Level.Build(); Camera.main.GetComponent<CameraFollow>().allowDebugFunctions = false; });
        Host.LoadLevel(0);
        Host.Step();
        Host.Press(KeyCode.F8);
        Assert.False(Directory.Exists(dir));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TitleWalkerPingPongs()
    {
        var w = Object.FindObjectOfType<TitlePlayerController>();
        var wp = Field<Transform[]>(w, "positions");
        var seen = new List<int>();
        // Records each waypoint the walker comes within 0.3 of, skipping repeats of the last one.
        // It stops at five entries or 800 steps. The sequence 0,1,2,1,0 shows the walker turns
        // back at each end instead of wrapping to 0.
        for (int i = 0; i < 800 && seen.Count < 5; i++)
        {
            Host.Step();
            int n = System.Array.FindIndex(wp, t => Vector3.Distance(t.position, w.transform.position) < 0.3f);
            if (n >= 0 && (seen.Count == 0 || seen[^1] != n)) seen.Add(n);
        }
        Assert.Equal(new[] { 0, 1, 2, 1, 0 }, seen);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ImpulseItemColliderDelayAndScatter()
    {
        var item = Find("ImpulseItem");
        var col = item.GetComponent<BoxCollider>();
        // The item starts with its collider off and an upward speed of 15 to 20.
        Vector3 v = Rb(item.transform).velocity;
        Assert.False(col.enabled);
        Assert.InRange(v.y, 15, 20);
        // The collider is still off at 0.28 s and on by 0.32 s, while the item is still above 2.
        Host.Run(0.28f);
        Assert.False(col.enabled);
        Host.Run(0.04f);
        Assert.True(col.enabled && item.transform.position.y > 2);
        // A reload must launch the item with a different velocity. Neither launch may have equal x
        // and z, so the sideways scatter varies per load.
        Host.LoadLevel(0);
        Vector3 v2 = Rb(Find("ImpulseItem").transform).velocity;
        Assert.True(v.x != v.z && v2.x != v2.z && v != v2);
        Assert.Empty(Host.Errors);
    }
}
