/*
 * Tests drive the one-process game through Harness. Configure resets the engine, opens the
 * configuration screen, picks a mode toggle and sets sliders by index. StartGame then clicks Play
 * and runs until the log says the level start has finished. The other helpers find cycles and
 * their walls by scanning live objects. Place moves a cycle one frame after spawn, and Crash waits
 * for a cycle to be destroyed and checks what its crash left. Harness.Wait and RunUntil turn
 * seconds into frames of Engine.Step, so distances follow from the cycles' speed of 40 per second.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The offline game (issue 4) as a player drives it, from the menu to game over.
    /// </summary>
    public class OfflineGameTests
    {
        /// <summary>
        /// Configure, pick the mode and set the sliders from number first on.
        /// </summary>
        private static void Configure(string mode, int first, params float[] values)
        {
            // Harness.Start resets the engine and the game's singletons, so each call begins a
            // fresh game.
            Harness.Start();
            Harness.Frames(1);
            Harness.Click("[C]onfigure");
            Harness.Click(mode);
            for (int i = 0; i < values.Length; i++)
            {
                // Slider first + i gets values[i]. With first 5 and values 2, 1, d, p, sliders 5
                // to 8 get team count 2, team size 1, difficulty d and proactivity p, in the order
                // the modes test checks.
                GUIHost.Slide(first + i, values[i]);
            }
            Harness.Frames(1);
        }

        /// <summary>
        /// Configure with the practice sliders, play, and run until the engines start.
        /// </summary>
        private static void StartGame(string mode, params float[] values)
        {
            // Starting at slider 5 leaves the wall colour sliders 2 to 4 at their defaults.
            Configure(mode, 5, values);
            Harness.Click("[P]lay");
            // This waits at most 10 s and asserts nothing; later checks fail if the start never
            // finished.
            RunUntil(() => Harness.Logged("StartGameLevel() finished"), 10);
        }

        private static void RunUntil(System.Func<bool> done, float seconds)
        {
            // done is checked before each frame, so the loop stops on the first frame where it
            // holds, or after seconds / Engine.Step frames. Callers assert the outcome themselves.
            for (int i = 0; i < seconds / Engine.Step && !done(); i++)
            {
                Harness.Frames(1);
            }
        }

        private static List<CycleParameters> Cycles()
        {
            return Object.FindObjectsOfType(typeof(CycleParameters)).Cast<CycleParameters>().ToList();
        }

        private static CycleParameters Cycle(bool player)
        {
            // Find gives null when no cycle matches, for example once that cycle is destroyed.
            return Cycles().Find(c => c.PlayerData.IsUserControlled == player);
        }

        private static List<WallTimer> Walls(CycleParameters cycle)
        {
            // A wall belongs to a cycle when its owner is that cycle's movement component.
            return Object.FindObjectsOfType(typeof(WallTimer)).Cast<WallTimer>().Where(w => w.owner == cycle.moveCycleDigitally).ToList();
        }

        /// <summary>
        /// Moves a cycle after a frame, so that its first wall has started where it spawned.
        /// </summary>
        private static void Place(CycleParameters cycle, Vector3 position, float yaw)
        {
            Harness.Frames(1);
            cycle.transform.position = position;
            cycle.transform.rotation = Quaternion.Euler(0, yaw, 0);
        }

        [Fact]
        public void PlayerSetupTakesTenCharactersAndAColourBySwatchOrSliders()
        {
            // Sliders 2 to 4 set red, green and blue of the player's wall colour.
            Configure(null, 2, 0.1f, 0.9f, 0.1f);
            PlayerData self = GameData.Instance.PlayerSelfData;
            Assert.Equal(new Color(0.1f, 0.9f, 0.1f), self.WallColor);
            Assert.Contains("[button] [P]lay", GUIHost.LastFrame);
            // Green at 0.1 makes the colour (0.1, 0.1, 0.1), which is refused as too dark, and
            // Play is hidden.
            GUIHost.Slide(3, 0.1f);
            Harness.Frames(2);
            Assert.True(GUIHost.Drew("Wall color is too dark!"));
            Assert.DoesNotContain("[button] [P]lay", GUIHost.LastFrame);

            // The 19-character name is cut to its first ten, "Alexander " with its trailing space.
            GUIHost.Type(0, "Alexander the Great");
            // The button labelled with three spaces sets yellow, which also brings Play back.
            Harness.Click("   ");
            Harness.Frames(1);
            Assert.Equal("Alexander ", self.PlayerName);
            Assert.Equal(Color.yellow, self.WallColor);
            Assert.Contains("[button] [P]lay", GUIHost.LastFrame);
        }

        [Fact]
        public void ModesAreChosenByToggleOrCtrlShortcut()
        {
            Configure("P[r]actice TRaceON", 5, 1, 1, 3, 20);
            Harness.Frames(1);
            GameData data = GameData.Instance;
            Assert.Equal(new[] { 1, 1, 3, 20 }, new[] { data.TeamCount, data.TeamSize, data.DifficultyLevel, data.ProactiveLevel });
            Assert.True(GUIHost.Drew("Configuration for Practice Session"));
            Assert.True(GUIHost.Drew("You'll be playing alone!"));

            Input.Hold("leftctrl");
            string[] shortcuts = { "s", "t", "r" };
            string[] toggles = { "[S]ingle Player", "Play [T]utorial", "P[r]actice TRaceON" };
            for (int i = 0; i < shortcuts.Length; i++)
            {
                Harness.Key(shortcuts[i]);
                Harness.Frames(1);
                Assert.Contains("[toggle on] " + toggles[i], GUIHost.LastFrame);
                // Difficulty is drawn in every mode but the tutorial (i = 1), and team count only
                // in practice (i = 2).
                Assert.Equal(i != 1, GUIHost.Drew("Enemy Difficulty"));
                Assert.Equal(i == 2, GUIHost.Drew("Team Count"));
            }
            Input.Release("leftctrl");
            Assert.False(GUIHost.Drew("Use left ctrl"));
        }

        [Fact]
        public void PlaySpawnsTheTeamsInTurnAndStartsEveryEngine()
        {
            // Colour (0.2, 0.9, 0.3), then sliders 5 and 6 give 2 teams of 2, so four cycles
            // should spawn.
            Configure("P[r]actice TRaceON", 2, 0.2f, 0.9f, 0.3f, 2, 2);
            GUIHost.Type(0, "Flynn");
            Harness.Click("[P]lay");
            Assert.Equal("Arena_01", Application.loadedLevelName);

            List<CycleParameters> spawned = new List<CycleParameters>();
            // The cap of 5 ends the loop if extra cycles appear; the count check then reports
            // them.
            while (!Harness.Logged("StartGameLevel() finished") && spawned.Count < 5)
            {
                Harness.Frames(1);
                foreach (CycleParameters cycle in Cycles())
                {
                    if (!spawned.Contains(cycle))
                    {
                        spawned.Add(cycle);
                        Camera camera = (Camera)Object.FindObjectOfType(typeof(Camera));
                        // The camera is re-parented to each new cycle's team as it appears.
                        Assert.Equal(cycle.team.transform, camera.transform.parent);
                        Assert.True(camera.GetComponent<GlowEffect>().enabled);
                        // The first two cycles belong to team one; the second team exists only
                        // from the third cycle on.
                        Assert.Equal(spawned.Count > 2 ? 2 : 1, GameData.Instance.Teams.Count);
                    }
                }
            }
            Assert.Equal(4, spawned.Count);

            CycleParameters player = Cycle(true);
            Assert.Equal("Cycle: Flynn", player.name);
            Assert.Equal(new Color(0.2f, 0.9f, 0.3f), player.PlayerData.WallColor);
            Assert.All(Cycles(), c => Assert.True(c.moveCycleDigitally.CurrentVelocity == 40 && c.GetComponent<AudioSource>().isPlaying));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void RidingTurnsStartNewWallsAndOldWallsSinkAway()
        {
            StartGame("Play [T]utorial");
            CycleParameters player = Cycle(true);
            MoveCycleDigitally move = player.moveCycleDigitally;
            Vector3 start = player.transform.position;
            Harness.Wait(0.5f);
            // 0.5 s at speed 40 moves the cycle 20 along z, compared to 0 decimal places.
            Assert.Equal(20, player.transform.position.z - start.z, 0);
            WallTimer first = move.CurrentWallTimer;
            float length = first.transform.localScale.z;
            Harness.Wait(0.25f);
            // A further 0.25 s lengthens the current wall by 10.
            Assert.Equal(length + 10, first.transform.localScale.z, 0);

            foreach (WallTimer wall in Walls(player))
            {
                // A one-second wait lets the first wall sink within the few seconds this case
                // runs.
                wall.waitTimeSeconds = 1;
            }
            Harness.Key("left");
            // Left turns the heading from 0 to 270, so the cycle now moves toward smaller x.
            Assert.Equal(270, player.transform.eulerAngles.y, 1);
            Vector3 corner = player.transform.position;
            Harness.Wait(0.5f);
            // 0.5 s westward lowers x by 20.
            Assert.Equal(corner.x - 20, player.transform.position.x, 0);
            Transform second = move.CurrentWallTimer.transform;
            Assert.InRange(second.position.x, player.transform.position.x, corner.x);
            // The new wall lies between the corner and the cycle, and at 18 to 19 it is a little
            // shorter than the 20 ridden.
            Assert.InRange(second.localScale.z, 18, 19);

            Harness.Key("right");
            Assert.Equal(0, player.transform.eulerAngles.y, 1);
            // Right brings the heading back to 0, and another wall becomes current.
            Assert.StartsWith("LightWall 2 of", move.CurrentWallTimer.name);
            Harness.Wait(1.5f);
            Assert.True(first.transform.position.y < 0);
            Harness.Wait(1.5f);
            // The first wall has sunk below ground after 1.5 s, and 1.5 s later it is destroyed,
            // so the reference compares equal to null.
            Assert.True(first == null);
        }

        [Fact]
        public void OpponentsEvadeAsFarAheadAsTheirDifficultyAndTurnOnTheirOwnByProactivity()
        {
            // Level 10 sees the south wall 35 m ahead, level 1 8 m; both turn away from the east wall
            Assert.Equal(-165, FirstOpponentTurn(10, 0, 270).z, 0);
            // Both turns put the south wall at z -200: -165 - 35 and -192 - 8.
            Assert.Equal(-192, FirstOpponentTurn(1, 0, 270).z, 0);
            // With proactivity 40, even level 1 turns before z -150, far from any wall. A yaw of
            // -1 skips the heading check.
            Assert.True(FirstOpponentTurn(1, 40, -1).z > -150);
        }

        private static Vector3 FirstOpponentTurn(float difficulty, float proactivity, float yaw)
        {
            // Sliders 5 to 8 get team count 2 and team size 1, so there is exactly one opponent.
            StartGame("P[r]actice TRaceON", 2, 1, difficulty, proactivity);
            CycleParameters opponent = Cycle(false);
            Transform ai = opponent.transform;
            // The opponent starts at x 190 heading 180, toward smaller z.
            Place(opponent, new Vector3(190, 0.6f, 100), 180);
            // A heading more than 1 degree off 180 marks the first turn; the position then is
            // where it turned.
            RunUntil(() => Mathf.Abs(Mathf.DeltaAngle(ai.eulerAngles.y, 180)) > 1, 10);
            if (yaw >= 0)
            {
                Assert.Equal(yaw, ai.eulerAngles.y, 1);
            }
            return ai.position;
        }

        [Fact]
        public void CrashesKillCountAnnounceExplodeAndSinkTheWalls()
        {
            // An opponent across the player's wall, then the player into the arena wall
            StartGame("[S]ingle Player");
            CycleParameters player = Cycle(true);
            CycleParameters opponent = Cycle(false);
            Harness.Wait(0.5f);
            // The opponent is 0.5 to the side and 10 behind the player's spot, heading 270, so it
            // rides across the wall the player has laid.
            Place(opponent, player.transform.position + new Vector3(0.5f, 0, -10), 270);
            List<WallTimer> walls = Crash(opponent, "crashed into wall of " + player.PlayerData.PlayerName, s => s.WallVictims, false, player.PlayerData);
            Harness.Wait(3.5f);
            // After 3.5 s each of the opponent's walls is destroyed or has sunk below 0.5.
            Assert.True(walls.TrueForAll(w => w == null || w.transform.position.y < 0.5f));
            // Heading 0 from z 198, the player rides into the arena edge within the two seconds
            // Crash allows.
            Place(player, new Vector3(-16, 0.6f, 198), 0);
            Crash(player, "did not respect the arena walls", s => s.NoRespectCrashs, true);

            // Into one's own older wall: three left turns close a square
            StartGame("Play [T]utorial");
            player = Cycle(true);
            Harness.Wait(1);
            // After 40 northward, three left turns 20 apart leave the cycle heading east, 20 north
            // of its start, so its last side crosses its first wall.
            for (int i = 0; i < 3; i++)
            {
                Harness.Key("left");
                Harness.Wait(0.5f);
            }
            Crash(player, "crashed into his own wall", s => s.SuicideCount, true);

            // Head-on into another cycle: both are gone, the later message stays on screen
            StartGame("[S]ingle Player");
            player = Cycle(true);
            opponent = Cycle(false);
            Place(opponent, player.transform.position + new Vector3(0, 0, 3), 180);
            // The expected message names the player as the one rammed, from the opponent's crash.
            Crash(player, " crashed right into Cycle: " + player.PlayerData.PlayerName, s => s.KamikazeCrashs, true);
            Assert.True(opponent == null);
            // The destroyed opponent compares equal to null, yet its managed object still gives
            // its PlayerData and its own kamikaze count.
            Assert.Equal(1, opponent.PlayerData.Stats.KamikazeCrashs);

            // One's own shot, bounced back by the cycle ahead
            StartGame("[S]ingle Player");
            player = Cycle(true);
            opponent = Cycle(false);
            Place(opponent, player.transform.position + new Vector3(0, 0, 15), 0);
            // The shot meets the opponent 15 ahead and comes back to the player.
            Harness.Key("x");
            Crash(player, "shot himself", s => s.ShotSelf, true);
            Assert.True(opponent.PlayerData.IsAlive);

            // Another's crash while the camera follows nothing still removes that cycle
            ((SmoothFollowSide)LevelStatus.Instance.cameraMain.GetComponent(typeof(SmoothFollowSide))).target = null;
            // Heading north at z 199.5, the opponent hits the arena edge within the two frames
            // run.
            Place(opponent, new Vector3(16, 0.6f, 199.5f), 0);
            Harness.Frames(2);
            Assert.True(opponent == null);
        }

        /// <summary>
        /// Runs until the cycle is gone and checks what its crash left and whom it credited.
        /// </summary>
        private static List<WallTimer> Crash(CycleParameters cycle, string message, System.Func<PlayerStats, int> stat, bool own, PlayerData credited = null)
        {
            // The data and walls are taken first, since the cycle reference compares equal to null
            // once it is destroyed.
            PlayerData data = cycle.PlayerData;
            List<WallTimer> walls = Walls(cycle);
            Assert.NotEmpty(walls);
            RunUntil(() => cycle == null, 2);
            Assert.True(cycle == null);
            Assert.False(data.IsAlive);
            // The stat is read from the credited player when one is given, otherwise from the
            // crashed cycle's own data.
            Assert.Equal(1, stat((credited ?? data).Stats));
            // The crash message is drawn on the frame after the cycle is gone.
            Harness.Frames(1);
            Assert.True(GUIHost.Drew(message));
            Assert.True(walls.TrueForAll(w => w.renderer.material.color == Color.white));
            Camera main = LevelStatus.Instance.cameraMain;
            Assert.True(main.GetComponent<GlowEffect>().enabled);
            Transform target = main.GetComponent<SmoothFollowSide>().target;
            // After one's own crash the camera follows the explosion; after another's it falls
            // back to the camera reference.
            Assert.Equal(own ? "CycleExplosion(Clone)" : "CameraReference", target.name);
            Assert.Empty(Engine.Errors);
            return walls;
        }

        [Fact]
        public void ChaseCameraFollowsAndTakesDistanceViewAndTurnKeys()
        {
            StartGame("Play [T]utorial");
            Transform camera = LevelStatus.Instance.cameraMain.transform;
            SmoothFollowSide follow = camera.GetComponent<SmoothFollowSide>();
            Transform target = Cycle(true).cameraReference;
            // gap is the horizontal distance; scaling by (1, 0, 1) drops the height difference.
            System.Func<float> gap = () => Vector3.Scale(camera.position - target.position, new Vector3(1, 0, 1)).magnitude;
            // aside is the signed angle from the cycle's heading to the camera's heading.
            System.Func<float> aside = () => Mathf.DeltaAngle(target.eulerAngles.y, camera.eulerAngles.y);
            Harness.Wait(0.2f);
            Assert.Same(target, follow.target);
            // The camera settles 10 behind the cycle, to one decimal place.
            Assert.Equal(10, gap(), 1);

            Harness.Key("a");
            Assert.Equal(-15, follow.CurrentLeftRightRotation, 1);
            Harness.Key("d");
            Assert.Equal(15, follow.CurrentLeftRightRotation, 1);
            Input.Hold("q");
            Harness.Wait(1);
            Assert.True(aside() < -30);
            Input.Release("q");
            Input.Hold("e");
            // E is held longer because the camera must swing from below -30 to above 30, at least
            // 60 degrees, where Q covered about 45 from 15.
            Harness.Wait(1.5f);
            Assert.True(aside() > 30);
            Input.Release("e");

            string[] keys = { "2", "1", "3" };
            float[] distances = { 3, 0.1f, 9 };
            for (int i = 0; i < keys.Length; i++)
            {
                Harness.Key(keys[i]);
                Harness.Wait(1.5f);
                // Each key sets a new distance; after 1.5 s to settle, the gap must lie within 1
                // above it.
                Assert.InRange(gap(), distances[i], distances[i] + 1);
            }
            // All this riding in the tutorial ended in no crash.
            Assert.True(Cycle(true).PlayerData.IsAlive);
        }

        [Fact]
        public void GameOverReturnsToTheMenuReadyForAnotherGame()
        {
            StartGame("Play [T]utorial");
            CycleParameters player = Cycle(true);
            Place(player, new Vector3(-16, 0.6f, 198), 0);
            // Placed facing the arena edge, the player crashes within a second.
            RunUntil(() => player == null, 1);
            Harness.Wait(2.5f);
            // Game over keeps the arena loaded for at least 2.5 s after the crash.
            Assert.Equal("Arena_01", Application.loadedLevelName);
            // Within 2 s more the game returns to the Startup menu.
            RunUntil(() => Application.loadedLevelName == "Startup", 2);
            Harness.Frames(1);
            Assert.Empty(GameData.Instance.Teams);
            Assert.Contains("[button] [P]lay", GUIHost.LastFrame);

            Harness.Click("[P]lay");
            // The wait ends once the new player cycle exists and its movement is enabled.
            RunUntil(() => Cycle(true) != null && Cycle(true).moveCycleDigitally.enabled, 3);
            Assert.Equal("Arena_01", Application.loadedLevelName);
            Assert.Single(GameData.Instance.Teams);
            // The tutorial has one team with one cycle, so nothing from the previous game remains.
            Assert.Single(Cycles());
            Assert.Empty(Engine.Errors);
        }
    }
}
