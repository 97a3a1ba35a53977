/*
 * Exercises power-ups inside this test process: each test starts the game through Harness, moves
 * the player's cycle or an opponent by setting transforms, presses keys, then steps frames and
 * checks components, sounds, cameras, drawn GUI lines and Engine.Errors. The private Until steps
 * frames until a condition holds. All snapshots every live object of a type, so the same objects
 * can be checked again after they move or are destroyed. After reads the GUI line drawn right
 * after a given one.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Power-ups: riding into one, using them by their keys, and the HUD that shows them.
    /// </summary>
    public class PowerUpTests
    {
        /// <summary>
        /// Runs frames until <paramref name="done"/> holds, for at most the given seconds.
        /// </summary>
        private static bool Until(Func<bool> done, float seconds = 10)
        {
            // The condition is checked before each frame, and at most seconds / Engine.Step frames
            // run; if Engine.Step were 0.02, the default 10 seconds would allow up to 500 frames.
            for (int i = 0; i < seconds / Engine.Step && !done(); i++)
            {
                Harness.Frames(1);
            }
            // Checked again so that a condition which becomes true on the last allowed frame still
            // counts.
            return done();
        }

        private static T[] All<T>()
        {
            // The returned array is a snapshot; Unity objects destroyed later stay in it and
            // compare equal to null, which the wall checks further down rely on.
            return UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        }

        private static string After(string line)
        {
            // Returns the line after the first exact match; if the line is absent, IndexOf gives
            // -1 and the first drawn line comes back.
            return GUIHost.LastFrame[GUIHost.LastFrame.IndexOf(line) + 1];
        }

        [Fact]
        public void RidingIntoAPowerUpCollectsItAndRunsThePickupToItsEnd()
        {
            Harness.Start();
            Harness.Play(null, 2.5f);
            PlayerData self = GameData.Instance.PlayerSelfData;
            // The level's power-up array is indexed by the PowerUpType value.
            PowerUp powerUp = LevelStatus.Instance.powerUps[(int)PowerUp.PowerUpType.Jump];
            GameObject icon = powerUp.icon;
            // Puts the cycle 4 units short of the power-up along z, at the 0.6 riding height, so
            // its forward motion carries it into the pickup.
            LevelStatus.Instance.player.position = powerUp.transform.position + new Vector3(0, 0.6f, -4);

            Assert.True(Until(() => self.PowerUpCount(PowerUp.PowerUpType.Jump) == 1));
            Assert.True(powerUp.powerUpPickUp.isPlaying);
            Assert.False(powerUp.powerUpSound.isPlaying);
            Assert.Equal(0f, powerUp.myLight.intensity);
            // Half a second after pickup the light is off and the icon has risen above y 3; it
            // then falls under physics until its rigidbody sleeps.
            Harness.Wait(0.5f);
            Assert.False(powerUp.myLight.enabled);
            Assert.True(icon.transform.position.y > 3);

            Assert.True(Until(() => icon.rigidbody.IsSleeping()));
            Assert.True(icon.transform.position.y < 1.5f);
            Assert.True(powerUp.powerUpBounce.isPlaying);
            Assert.Equal(1f, powerUp.powerUpBounce.volume);

            // A destroyed power-up compares equal to null, so this waits for the pickup sequence
            // to finish; the count must still be 1 afterwards.
            Assert.True(Until(() => powerUp == null));
            // Single also requires that exactly one explosion clone exists.
            Assert.True(All<AudioSource>().Single(s => s.name == "PowerUpExplosion(Clone)").isPlaying);
            Assert.Equal(1, self.PowerUpCount(PowerUp.PowerUpType.Jump));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void KeysChangeSpeedJumpDropWallsSmokeShowTheMapAndSlowTimeDown()
        {
            Harness.Start();
            Harness.Play(null, 2.5f);
            LevelStatus level = LevelStatus.Instance;
            Transform cycle = level.player;
            // The cycle is put back here before each speed key, so every timed boost starts from
            // the same free lane.
            Vector3 start = new Vector3(-16, 0.6f, -150);
            MoveCycleDigitally move = (MoveCycleDigitally)cycle.GetComponent(typeof(MoveCycleDigitally));
            AudioSource engine = (AudioSource)cycle.GetComponent(typeof(AudioSource));
            AudioSource music = (AudioSource)level.GetComponent(typeof(AudioSource));

            Harness.Key("f");
            Assert.True(move.smokeGenerator.emit && move.smokeSound.isPlaying);
            // Both forward keys give 60 and fall back to 40 once their time runs out, checked
            // after 4.1 seconds.
            foreach (string key in new[] { "w", "up" })
            {
                cycle.position = start;
                Harness.Key(key);
                Assert.Equal(60f, move.CurrentVelocity);
                Harness.Wait(4.1f);
                Assert.Equal(40f, move.CurrentVelocity);
            }
            // Smoke started by "f" is still emitting after the two boosts, about 8.2 seconds in,
            // and has stopped after the next 5.1-second wait.
            Assert.True(move.smokeGenerator.emit);
            cycle.position = start;
            // Both brake keys give 25, which returns to 40 after 5.1 seconds.
            Harness.Key("s");
            Assert.Equal(25f, move.CurrentVelocity);
            Harness.Wait(5.1f);
            Assert.Equal(40f, move.CurrentVelocity);
            Assert.False(move.smokeGenerator.emit || move.smokeSound.isPlaying);
            cycle.position = start;
            Harness.Key("down");
            Assert.Equal(25f, move.CurrentVelocity);

            // A jump swaps to the jump camera and dims the music to 0.3; both revert once the
            // cycle is back at 0.6.
            Harness.Key("space");
            Assert.True(level.cameraJump.gameObject.active);
            Assert.False(level.cameraMain.gameObject.active);
            Assert.Equal(0.3f, music.volume);
            Assert.True(move.jumpSound.isPlaying);
            Harness.Wait(1);
            Assert.True(cycle.position.y > 5);
            Assert.True(Until(() => level.cameraMain.gameObject.active));
            Assert.False(level.cameraJump.gameObject.active);
            Assert.Equal(0.6f, cycle.position.y);
            Assert.Equal(1f, music.volume);

            Harness.Key("m");
            Harness.Frames(1);
            // After one frame the map camera has the cycle's x, and the main camera stays active
            // next to it.
            Assert.Equal(cycle.position.x, level.cameraMap.transform.position.x);
            Assert.True(level.cameraMap.gameObject.active && level.cameraMain.gameObject.active);

            // Walls are captured before "r": after 1 second they have sunk below ground, and after
            // 3 more they are destroyed.
            WallTimer[] walls = All<WallTimer>();
            Assert.NotEmpty(walls);
            Harness.Key("r");
            Harness.Wait(1);
            Assert.All(walls, wall => Assert.True(wall.transform.position.y < 0));
            Harness.Wait(3);
            Assert.All(walls, wall => Assert.True(wall == null));

            cycle.position = start;
            Harness.Key("t");
            Harness.Wait(1);
            Assert.Equal(level.bulletTimeScale, Time.timeScale);
            Assert.True(engine.pitch < 0.7f && music.pitch < 0.7f);
            // Bullet time may last up to 30 seconds; the pitches and time scale must then be back
            // at exactly 1.
            Assert.True(Until(() => !level.IsBulletTime, 30));
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(1f, engine.pitch);
            Assert.Equal(1f, music.pitch);
            Assert.True(GameData.Instance.PlayerSelfData.IsAlive);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AShotFliesExplodesBouncesOffACycleCrashesItsOwnerAndRemovesAWall()
        {
            Harness.Start();
            Harness.Play("[S]ingle Player", 4);
            Transform cycle = LevelStatus.Instance.player;
            PlayerData self = GameData.Instance.PlayerSelfData;
            CycleParameters enemy = LevelStatus.Instance.playersList.Single(c => c.transform != cycle);

            // In a free lane the shot flies until its life ends and explodes
            cycle.position = new Vector3(-100, 0.6f, -190);
            Harness.Key("x");
            // Exactly one projectile must exist after the fire key.
            Projectile shot = All<Projectile>().Single();
            float z = shot.transform.position.z;
            Harness.Wait(1);
            // The shot must move more than 60 units along z within one second.
            Assert.True(shot.transform.position.z > z + 60 && shot.soundProjectileFly.isPlaying);
            Harness.Wait(3.1f);
            Assert.True(shot.soundExplosionNormal.isPlaying);
            Assert.False(shot.soundProjectileFly.isPlaying || shot.lightSource.enabled);
            // After its explosion the shot object is destroyed, so it compares equal to null.
            Harness.Wait(4.1f);
            Assert.True(shot == null);

            // Back on the lane of its first wall, with the opponent ahead
            cycle.position = new Vector3(-16, 0.6f, -140);
            enemy.transform.position = new Vector3(-16, 0.6f, -110);
            enemy.transform.rotation = cycle.rotation;
            // Only the player's own walls are kept, since the returning shot has to remove one of
            // these.
            WallTimer[] walls = All<WallTimer>().Where(w => w.ownerPlayer == self).ToArray();
            Harness.Key("x");
            shot = All<Projectile>().Single();
            // The shot bounces off the opponent ahead, comes back and crashes its owner, while the
            // opponent stays alive.
            Assert.True(Until(() => shot.soundBounce.isPlaying));
            Assert.True(Until(() => !self.IsAlive));
            Assert.True(Harness.Logged("shot himself"));
            Assert.True(enemy.PlayerData.IsAlive);
            Assert.True(Until(() => shot.soundExplosionWall.isPlaying));
            Harness.Wait(0.5f);
            // At least one own wall has sunk below ground half a second after the wall explosion.
            Assert.Contains(walls, wall => wall.transform.position.y < 0);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheHudShowsPowerUpsStatsVelocityMessagesAndTheViewsOfTheDead()
        {
            Harness.Start();
            Harness.Play("[S]ingle Player", 4);
            LevelStatus level = LevelStatus.Instance;
            Transform cycle = level.player;
            PlayerData self = GameData.Instance.PlayerSelfData;
            CycleParameters enemy = level.playersList.Single(c => c.transform != cycle);
            // Before anything happens the HUD shows the base velocity of 40 and both teams with
            // their players alive.
            Assert.Contains("[label] Velocity: 40.0 m/s", GUIHost.LastFrame);
            Assert.Contains("[box] Game-Stats", GUIHost.LastFrame);
            Assert.Contains("[label] Team " + self.Team.TeamName, GUIHost.LastFrame);
            Assert.Contains("[label] Team " + enemy.PlayerData.Team.TeamName, GUIHost.LastFrame);
            Assert.Contains("[label] " + self.PlayerName + ": Alive", GUIHost.LastFrame);
            Assert.Contains("[label] " + enemy.PlayerData.PlayerName + ": Alive", GUIHost.LastFrame);
            Assert.DoesNotContain("[label image] HUD Smoke", GUIHost.LastFrame);

            // Smoke used before any was collected, then one collected
            Harness.Key("f");
            // The smoke key was pressed with none collected; ten frames later the cycle, placed 4
            // units before the smoke pickup, has taken it, so the HUD digit beside the smoke image
            // reads 1.
            PowerUp powerUp = level.powerUps[(int)PowerUp.PowerUpType.Smoke];
            cycle.position = powerUp.transform.position + new Vector3(0, 0.6f, -4);
            Harness.Frames(10);
            Assert.Equal("[label image] Digit 1", After("[label image] HUD Smoke"));
            Assert.DoesNotContain("[label image] HUD SloMo", GUIHost.LastFrame);

            // The player crashes into the arena wall
            cycle.position = new Vector3(-16, 0.6f, 198);
            // z 198 is outside the arena, so two frames are enough for the crash and its message.
            Harness.Frames(2);
            Assert.True(GUIHost.Drew(self.PlayerName + " did not respect the arena walls"));
            Assert.Contains("[label] " + self.PlayerName + ": Dead", GUIHost.LastFrame);
            // Once dead, the player's HUD no longer draws velocity or power-up icons, and the
            // Overview and View buttons switch cameras.
            Assert.False(GUIHost.Drew("Velocity") || GUIHost.Drew("HUD Smoke"));
            Harness.Click("Overview");
            Assert.True(level.cameraOverview.gameObject.active);
            Assert.False(level.cameraMain.gameObject.active);
            Harness.Click("View");
            Assert.True(level.cameraMain.gameObject.active);
            Assert.False(level.cameraOverview.gameObject.active);
            SmoothFollowSide follow = (SmoothFollowSide)level.cameraMain.GetComponent(typeof(SmoothFollowSide));
            // The View button makes the main camera follow the remaining opponent.
            Assert.Equal(enemy.cameraReference, follow.target);
            Harness.Frames(1);
            Assert.DoesNotContain("[button] View", GUIHost.LastFrame);

            // The last enemy crashes too
            enemy.transform.position = new Vector3(100, 0.6f, -199.6f);
            // The enemy placed at z -199.6 hits the arena wall within one frame, which ends the
            // round as a win.
            Harness.Frames(1);
            Assert.True(GUIHost.Drew("You WON!!!"));
            Assert.Empty(Engine.Errors);
        }
    }
}
