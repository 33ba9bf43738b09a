// The menu's jobs as two players do them: connect, nickname, matchmaking, waiting room; then the
// rules they rest on (matching by class and size, master hand-over).
using Photon.Pun;
using Xunit;

/// <summary>
/// Each test drives the menu in fresh worlds. Pair puts Alice in a room first, so she creates it.
/// </summary>
public class MenuTests : Players
{
    /// <summary>Alice, a Defender, makes a room of the size; then Bob searches as a Mechanic.</summary>
    Session Pair(string size, string between = "", string bobSize = null, string bobClass = "Mechanic")
    {
        var s = Start("alice", "bob");
        // between runs after Alice's room exists and before Bob searches, for example to close the
        // room.
        Play(s, $"alice type NameInput Alice; alice click LobbyButton; alice type RoomSizeInput {size}; alice click DefenderButton; wait 0.1; {between}");
        // Bob's size defaults to Alice's, so by default the two match.
        Play(s, $"bob type NameInput Bob; bob click LobbyButton; bob type RoomSizeInput {bobSize ?? size}; bob click {bobClass}Button; wait 0.1");
        return s;
    }

    [Fact]
    public void Connect_MenuShowsLobbyButtonAndPlayerName()
    {
        var s = Start("alice", "bob");
        foreach (var name in new[] { "alice", "bob" })
        {
            var screen = Screen(s, name + " show MainPanel");
            Assert.Contains("LobbyButton", screen);
            // Before anyone types, the name field holds "Player" and a number.
            Assert.Matches(@"NameInput \[Player \d+\]", screen);
        }
    }

    [Fact]
    public void Nickname_IsSavedAndShownAfterLeavingRoom()
    {
        var s = Start("alice");
        Play(s, "alice type NameInput Alice");
        Assert.Contains("Saved player name as [Alice]", s["alice"].Log);
        // BackButton and then CancelButton take her back to the main panel, where the saved name
        // is shown.
        Play(s, "alice click LobbyButton; alice click DefenderButton; wait 0.1; alice click BackButton; wait 1.1; alice click CancelButton; wait 0.1");
        Assert.Contains("NameInput [Alice]", Screen(s, "alice show MainPanel"));
    }

    [Fact]
    public void Matchmaking_DefenderMakesRoomForMechanicWhoJoinsIt()
    {
        var s = Pair("2");
        // No room fits a lone Defender, so Alice creates one.
        Assert.Contains("Failed finding a room matching the user settings, creating a new room!", s["alice"].Log);
        // HC holds the class the room wants: Mechanic, the other class from its Defender creator.
        Assert.Equal("Mechanic", In(s, "alice", () => PhotonNetwork.CurrentRoom.CustomProperties["HC"]));
        // Both worlds hold the very same room object.
        Assert.Same(In(s, "alice", () => PhotonNetwork.CurrentRoom), In(s, "bob", () => PhotonNetwork.CurrentRoom));
    }

    [Fact]
    public void Matchmaking_TakenRoomNameFailsToCreate()
    {
        var s = Start("alice", "bob");
        Play(s, "alice click LobbyButton; alice type RoomNameInput Den; alice click DefenderButton; wait 0.1");
        Play(s, "bob click LobbyButton; bob type RoomNameInput Den; bob click DefenderButton; wait 0.1");
        // The second create with the name Den fails, and Bob stays out of any room.
        Assert.Contains("Tried to create a new room but failed, there must already be a room with the same name!", s["bob"].Log);
        Assert.False(In(s, "bob", () => PhotonNetwork.InRoom));
    }

    [Fact]
    public void Matchmaking_CancelShowsMainPanelThenItsButtons()
    {
        var s = Start("alice");
        Play(s, "alice click LobbyButton; alice click CancelButton");
        var screen = Screen(s, "alice show");
        Assert.Contains("NameInput", screen);
        // Right after cancelling, the main panel shows without its LobbyButton; the button returns
        // after 0.1 s.
        Assert.DoesNotContain("LobbyPanel", screen);
        Assert.DoesNotContain("LobbyButton", screen);
        Play(s, "wait 0.1");
        Assert.Contains("LobbyButton", Screen(s, "alice show MainPanel"));
    }

    [Fact]
    public void WaitingRoom_ListsBothAndBackLeavesForLobby()
    {
        var s = Pair("3");
        // Alice is listed before Bob in both worlds.
        Assert.Matches("(?s)Alice.*Bob", Screen(s, "alice show PlayerList"));
        Assert.Matches("(?s)Alice.*Bob", Screen(s, "bob show PlayerList"));
        Play(s, "bob click BackButton; wait 0.1");
        Assert.DoesNotContain("Bob", Screen(s, "alice show PlayerList"));
        // Straight after leaving, Bob is in neither a room nor the lobby; he reaches the lobby
        // within a second.
        Assert.False(In(s, "bob", () => PhotonNetwork.InRoom || PhotonNetwork.InLobby));
        Play(s, "wait 1");
        Assert.True(In(s, "bob", () => PhotonNetwork.InLobby));
    }

    [Theory, InlineData(false), InlineData(true)]
    public void WaitingRoom_FullRoomCountsDownIntoGame(bool close)
    {
        // Alice closes the room, or leaves it open, before Bob joins; either way the room fills.
        var s = Pair("2", close ? "alice toggle RoomOpenToggle off" : "");
        Assert.Contains("Room full, the game starts", Screen(s, "alice show FullRoomPanel"));
        Assert.Contains("Room full, the game starts", Screen(s, "bob show FullRoomPanel"));
        Play(s, "wait 2.5");
        // At 2.5 s both worlds are still in the menu; by 3.5 s both are in the game scene.
        Assert.All(s.Worlds, w => Assert.Equal(0, w.sceneIndex));
        Play(s, "wait 1");
        Assert.All(s.Worlds, w => Assert.Equal(1, w.sceneIndex));
        // IsOpen ends false only when the toggle closed the room.
        Assert.Equal(!close, In(s, "alice", () => PhotonNetwork.CurrentRoom.IsOpen));
    }

    [Fact]
    public void WaitingRoom_RoomOfOneStartsAlone()
    {
        var s = Start("alice");
        // A room of size 1 is full at once and starts after the same countdown.
        Play(s, "alice click LobbyButton; alice type RoomSizeInput 1; alice click DefenderButton; wait 3.5");
        Assert.Equal(1, s["alice"].sceneIndex);
    }

    [Theory, InlineData("2", "Defender"), InlineData("3", "Mechanic")]
    public void Matching_NeedsTheWantedClassAndTheSameSize(string aliceSize, string bobClass)
    {
        // In the first case the sizes match but Bob also wants Defender. In the second the class
        // fits but the sizes, 3 and 2, differ. Either way Bob ends alone in a room of his own.
        var s = Pair(aliceSize, bobSize: "2", bobClass: bobClass);
        Assert.NotSame(In(s, "alice", () => PhotonNetwork.CurrentRoom), In(s, "bob", () => PhotonNetwork.CurrentRoom));
        Assert.Equal(1, In(s, "bob", () => PhotonNetwork.CurrentRoom.PlayerCount));
    }

    [Fact]
    public void MasterLeaving_HandsMasterToTheOther()
    {
        var s = Pair("3");
        // Alice created the room, so she is master until she leaves.
        Assert.True(In(s, "alice", () => PhotonNetwork.IsMasterClient));
        Assert.False(In(s, "bob", () => PhotonNetwork.IsMasterClient));
        Play(s, "alice click BackButton; wait 0.1");
        Assert.True(In(s, "bob", () => PhotonNetwork.IsMasterClient));
    }
}
