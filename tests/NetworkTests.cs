/*
 * Each test opens a Peers in a using block and starts the master server, standalone server or
 * player programs it needs as children. It drives Alice in this process by clicks and keys, and
 * scripts the children with text commands through Send. The peers run on their own, so checks go
 * through peers.Until with a condition and a time limit instead of fixed waits. A child's state is
 * read from its log lines by Count and from its last drawn GUI lines by Gui. Closing a child's
 * standard input is how that player quits.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Multiplayer between separate programs on this machine: the master server, the standalone
    /// server, this process as the player Alice and a child process as the player Bob.
    /// </summary>
    public class NetworkTests
    {
        [Fact]
        public void StandaloneServerStartsAloneDrawsNothingAndForgetsTheLobbyWhenEmpty()
        {
            using (Peers peers = new Peers())
            {
                Peers.Child master = peers.Master();
                Peers.Child server = peers.Server();
                Assert.True(server.Count("Directly connectable public IP address.") > 0);
                // Count must be exactly 1, so the server registers with the master once, on port
                // 25002.
                Assert.True(peers.Until(() => master.Count("Registered RenraVelUMTRON_MP 'TheOnlyGame-JoinIn!!!' (V0.8) on port 25002") == 1, 5));
                // An empty GUI list shows the standalone server draws no interface at all.
                Assert.Empty(peers.Gui(server));

                // Alice creates a team and joins it, so the lobby holds state the server must
                // throw away once she leaves.
                peers.Local("Alice", true);
                peers.Click("+");
                peers.Click("Join");
                Assert.True(peers.Until(() => Peers.Shows("[button] Leave"), 3));
                peers.Click("Disconnect");
                // She was the last player, so leaving makes the server log its cleanup exactly
                // once.
                Assert.True(peers.Until(() => server.Count("No more players, cleaning up...") == 1, 5));

                peers.Click("[L]ogin");
                Assert.True(peers.Until(() => Network.isClient && Peers.Shows("Users online: 1 (Alice)"), 10));
                Assert.True(Peers.Shows("Click + to create first team!"));
                // No team survives the cleanup, both on Alice's screen and in her GameData.
                Assert.Empty(GameData.Instance.Teams);
            }
        }

        [Fact]
        public void LoginFindsJoinsOrNamesHostsAndAPlayerRegistersHisOwnServer()
        {
            using (Peers peers = new Peers())
            {
                peers.Local("Alice", false);
                peers.Click("[L]ogin");
                // With no master running yet, login fails, and Harness.Logged finds the error in
                // this process's log.
                Assert.True(peers.Until(() => Harness.Logged("Could not connect to master server: ConnectionFailed"), 2));

                Peers.Child master = peers.Master();
                peers.Click("[L]ogin");
                // This is checked right after the click with no extra frames, so the polling state
                // shows at once.
                Assert.True(Peers.Shows("Polling..."));
                Assert.True(peers.Until(() => Peers.Shows("No hosts found - please retry!"), 8));

                // The raw connection registers a host with the master on port 23457 as
                // tab-separated fields ending in a newline. The using block keeps that connection
                // open until the standalone server has been killed.
                using (TcpClient old = new TcpClient("127.0.0.1", 23457))
                {
                    byte[] line = Encoding.UTF8.GetBytes("REGISTER\tRenraVelUMTRON_MP\tOld Game\tV0.7\t25009\t1\t20\tFalse\n");
                    old.GetStream().Write(line, 0, line.Length);
                    Assert.True(peers.Until(() => master.Count("Registered RenraVelUMTRON_MP 'Old Game'") == 1, 3));
                    peers.Click("[L]ogin");
                    // The only listed host has version V0.7, unlike this build's V0.8, so login
                    // reports the mismatch, and one more second shows no connection was made.
                    Assert.True(peers.Until(() => Peers.Shows("Server currently running is for version V0.7, this build is for V0.8!"), 3));
                    peers.Run(1);
                    Assert.False(Network.isClient);

                    Peers.Child server = peers.Server();
                    peers.Click("[L]ogin");
                    // Once a matching server is listed too, the old host stays in the list marked
                    // with its version, while the new one shows its 1 of 20 players.
                    Assert.True(peers.Until(() => Peers.Shows("Old Game 1 / 20 - is for V0.7, but this build is for V0.8!"), 3));
                    Assert.True(Peers.Shows("[label] TheOnlyGame-JoinIn!!! 1 / 20"));
                    peers.Click("Connect");
                    Assert.True(peers.Until(() => Network.isClient, 5));
                    peers.Click("Disconnect");
                    // The disconnect is checked on both ends: the server logs Alice leaving, and
                    // this process is no longer a client.
                    Assert.True(peers.Until(() => server.Count("Player disconnected: Alice") == 1 && !Network.isClient, 5));
                    server.Process.Kill();
                    Assert.True(peers.Until(() => master.Count("Dropped RenraVelUMTRON_MP 'TheOnlyGame-JoinIn!!!'") == 1, 5));
                }

                peers.Click("NAT-Check");
                Assert.True(Peers.Shows("Directly connectable public IP address."));
                peers.Click("Start Server");
                // The count reaches 2 because the killed standalone server's earlier registration
                // is counted as well.
                Assert.True(peers.Until(() => master.Count("Registered RenraVelUMTRON_MP 'TheOnlyGame-JoinIn!!!'") == 2 && Peers.Shows("Stop Server"), 5));

                // Two players join her server and see each other; one who quits is gone from it
                Peers.Child bob = peers.Player("Bob");
                Peers.Child carol = peers.Player("Carol");
                // Alice hosts and is not in her own list, so 2 users here are Bob and Carol. Carol
                // must see the same count.
                Assert.True(peers.Until(() => Peers.Shows("Users online: 2"), 15));
                Assert.True(peers.Until(() => peers.Gui(carol).Exists(l => l.Contains("Users online: 2")), 10));
                // Closing Bob's standard input ends his process, and Alice's list drops him.
                bob.Process.StandardInput.Close();
                Assert.True(peers.Until(() => Peers.Shows("Users online: 1 (Carol)"), 10));

                peers.Click("Stop Server");
                Assert.True(peers.Until(() => master.Count("Dropped RenraVelUMTRON_MP 'TheOnlyGame-JoinIn!!!'") == 2, 5));
                // Stopping the server sends Carol back to the login screen.
                Assert.True(peers.Until(() => peers.Gui(carol).Contains("[button] [L]ogin"), 10));
                Assert.Empty(Engine.Errors);
            }
        }

        [Fact]
        public void PlayersAreRegisteredEverywhereAndRemovedWhenTheyQuit()
        {
            using (Peers peers = new Peers())
            {
                peers.Master();
                peers.Server();
                peers.Local("Alice", true);
                peers.Click("+");
                peers.Click("Join");
                Peers.Child bob = peers.Player("Bob");
                bool sound = false;
                // The |= keeps the flag set once the login sound has played in any polled frame.
                // The sound may have stopped by the time both names show.
                Assert.True(peers.Until(() => (sound |= SoundManager.Instance.userLoggedIn.isPlaying) && Peers.Shows("Users online: 2 (Alice, Bob)"), 15));
                Assert.True(Peers.Shows("NETWORK: Bob connected"));

                // Each script runs two frames after its click, so Gui(bob) returns the screen that
                // click produced.
                bob.Send("click Stats", "frames 2");
                var stats = peers.Gui(bob);
                Assert.Contains("[label] Player stats", stats);
                Assert.Contains("[label] Alice", stats);
                bob.Send("click Teams", "frames 2");
                var lobby = peers.Gui(bob);
                Assert.Contains("[label] Team 1", lobby);
                Assert.Contains("[label] Alice", lobby);
                // Bob also sees both users, so the online list reaches him and not only Alice.
                Assert.Contains(lobby, l => l.Contains("Users online: 2"));

                bob.Process.StandardInput.Close();
                Assert.True(peers.Until(() => Peers.Shows("Users online: 1 (Alice)"), 10));
                Assert.True(Peers.Shows("NETWORK: Bob shut down game"));
            }
        }

        [Fact]
        public void LobbyTeamChangesReachEveryPeer()
        {
            using (Peers peers = new Peers())
            {
                Peers.Child bob = peers.Lobby();
                // Alice has no team yet, so the lobby asks her to join one.
                Assert.True(peers.Until(() => Peers.Shows("You need to join a team to play in multiplayer mode!"), 3));

                peers.Click("+");
                peers.Click("Join");
                // Renames the team by typing into the field that Peers.Field finds for Team 1.
                GUIHost.Type(Peers.Field("Team 1"), "Red Team");
                // With a single team, the lobby warns that a session needs two.
                Assert.True(peers.Until(() => Peers.Shows("There must be at least 2 teams for a multiplayer session!"), 3));
                List<string> lobby = null;
                // lobby is assigned inside the condition, so the snapshot that passed is the one
                // checked afterwards.
                Assert.True(peers.Until(() => (lobby = peers.Gui(bob)).Contains("[label] Red Team"), 5));
                Assert.Contains("[label] Alice", lobby);

                // Bob's scripted Join and Leave must show up and vanish in Alice's lobby.
                bob.Send("click Join", "wait 3");
                Assert.True(peers.Until(() => Peers.Shows("[label] Bob"), 5));
                bob.Send("click Leave", "wait 3");
                Assert.True(peers.Until(() => !Peers.Shows("[label] Bob"), 5));
                peers.Click("Leave");
                peers.Click("-");
                // Leaving and then removing the only team empties it here at once; Bob only sees
                // the change after it travels to him.
                Assert.Empty(GameData.Instance.Teams);
                Assert.True(peers.Until(() => (lobby = peers.Gui(bob)).Contains("[label] Click + to create first team!"), 5));
                Assert.DoesNotContain("[label] Red Team", lobby);
            }
        }

        [Fact]
        public void ChatLinesReachTheOtherPlayers()
        {
            using (Peers peers = new Peers())
            {
                Peers.Child bob = peers.Lobby();
                Assert.True(Peers.Shows("NETWORK: Bob connected"));

                // Return puts focus on the chat input.
                peers.Key("return");
                Assert.Equal("Chat input field", GUIHost.FocusedControl);
                GUIHost.Type(Peers.ChatField(GUIHost.LastFrame), "Hello Bob");
                // The short run lets the field take the typed text before the second Return sends
                // it.
                peers.Run(0.05f);
                peers.Key("return");
                Assert.True(Peers.Shows("You: Hello Bob"));
                Assert.True(peers.Until(() => peers.Gui(bob).Contains("  [label] Alice: Hello Bob"), 5));
                peers.Key("return");
                // A third Return leaves the field, and no control keeps focus.
                Assert.Equal("", GUIHost.FocusedControl);

                // The window resizes from its corner and drags by its body
                EventType[] kinds = { EventType.MouseDown, EventType.MouseDrag, EventType.MouseUp };
                // Each row is one mouse event; kinds[i % 3] gives it press, drag or release. Rows
                // 0 to 2 press at the corner (405, 785) and release at (505, 755). Rows 3 to 5 do
                // the same on the body, from (100, 600) to (150, 550).
                float[,] at = { { 405, 785 }, { 505, 755 }, { 505, 755 }, { 100, 600 }, { 150, 550 }, { 150, 550 } };
                for (int i = 0; i < 6; i++)
                {
                    Event.Mouse(kinds[i % 3], new Vector2(at[i, 0], at[i, 1]));
                    // Each event gets its own 0.05 s, so the GUI handles it in separate frames.
                    peers.Run(0.05f);
                }
                Assert.True(Peers.Shows("[window] Chat (x:60.00, y:490.00, width:495.00, height:215.00)"));

                // Bob's script takes his chat field's name from his own GUI lines. It then opens,
                // fills and sends the message, and keeps running 3 s so it goes out.
                bob.Send("key return", "frames 2", "type " + Peers.ChatField(peers.Gui(bob)) + " Hi Alice", "frames 2", "key return", "wait 3");
                bool sound = false;
                // Same sticky flag as for the login sound, here for an arriving chat message.
                Assert.True(peers.Until(() => (sound |= SoundManager.Instance.chatMsgArrived.isPlaying) && Peers.Shows("Bob: Hi Alice"), 10));
            }
        }

        [Fact]
        public void AMatchIsAgreedPlayedOverTheServerDecidedThereAndCounted()
        {
            using (Peers peers = new Peers())
            {
                Peers.Child bob = peers.Lobby();
                peers.Click("+");
                peers.Click("Join");
                bob.Send("click +", "wait 2", "click Join", "frames 2", "click Join", "wait 2");
                // Teams[1] is the second team; one member there means Bob has joined it.
                Assert.True(peers.Until(() => GameData.Instance.Teams.Count == 2 && GameData.Instance.Teams[1].TeamMembers.Count == 1, 10));
                peers.Click("[P]lay");
                // Alice's Play only records her agreement; the match waits for both players.
                Assert.True(peers.Until(() => Peers.Shows("Alice is ready - now 1 of 2 players agreed to start session!"), 5));
                var prompt = peers.Gui(bob);
                bob.Send("wait 1");
                // The prompt is gathered from two snapshots of Bob's GUI taken one second apart,
                // so it counts if shown in either.
                prompt.AddRange(peers.Gui(bob));
                Assert.Contains("[label] Please hit [P]lay to start Multiplayer Game!", prompt);

                // The 40 s wait keeps Bob's process running through the match.
                bob.Send("click [P]lay", "wait 40");
                Assert.True(peers.Until(() => Application.loadedLevelName == "Arena_01", 5));
                Peers.Child carol = peers.Player("Carol");
                CycleParameters mine = null;
                // mine is captured in the condition for the later checks. The wait ends once
                // Alice's cycle is moving.
                Assert.True(peers.Until(() => (mine = GameData.Instance.PlayerSelfData.CycleParameters) != null && mine.moveCycleDigitally.CurrentVelocity > 0, 15));
                // Carol joined mid-match and added no cycle, so only Alice's and Bob's exist.
                Assert.Equal(2, Object.FindObjectsOfType(typeof(CycleParameters)).Length);
                peers.Run(1.5f);
                peers.Key("left");
                // Left turns Alice's cycle to heading 270.
                Assert.True(peers.Until(() => Mathf.Round(mine.transform.eulerAngles.y) == 270, 2));
                peers.Key("o");
                peers.Run(1.5f);
                peers.Key("right");
                peers.Key("down");
                // Carol, joining late, is shown both teams and both players alive.
                Assert.True(peers.Until(() => peers.Gui(carol).Exists(l => l.Contains("Active teams: 2, Players alive: 2")), 12));

                Assert.True(peers.Until(() => Peers.Shows("Team Team 1 won!"), 15));
                // Both go back to Startup, and Bob's loss is counted in the player list held by
                // Alice's process.
                Assert.True(peers.Until(() => Application.loadedLevelName == "Startup" && NetworkManager.Instance.Players.Exists(p => p.PlayerName == "Bob" && p.Stats.Loses == 1), 10));
                Assert.Equal(1, NetworkManager.Instance.GetPlayer(GameData.Instance.PlayerSelfData.UniqueID).Stats.Wins);
                peers.Click("Stats");
                Assert.True(Peers.Shows("[label] Player stats"));
                var chat = peers.Gui(bob);
                // Bob's chat holds Alice's line and the win announcement.
                Assert.Contains("  [label] Alice: Team divide!", chat);
                Assert.Contains("  [label] Team Team 1 won!", chat);
                Assert.Empty(Engine.Errors);
                // Besides this process's errors, no line that peers.Count checks may mention an
                // exception.
                Assert.Equal(0, peers.Count("Exception"));
            }
        }
    }
}
