// Scene 0, the menu: matchmaking by class, the waiting room and the full-room countdown.
using UnityEngine;
using UnityEngine.UI;
using static Build;

public static class MenuScene
{
    public static GameObject PlayerListing;

    public static void BuildPrefabs()
    {
        PlayerListing = Obj("PlayerListing");
        Label(PlayerListing, "Name", "");
    }

    public static void Load(World world)
    {
        var menu = Obj("Menu");
        var auto = menu.AddComponent<AutoMatchmaking>();
        var room = menu.AddComponent<MatchmakingRoom>();
        var canvas = Obj("Canvas");
        canvas.AddComponent<Canvas>();

        var main = Obj("MainPanel", canvas);
        var nameInput = Input(main, "NameInput", "", auto.PlayerNameUpdate);
        var lobbyButton = Button(main, "LobbyButton", "Lobby", auto.JoinLobbyOnClick);
        var pveButton = Button(main, "PvEButton", "PvE");
        lobbyButton.SetActive(false);
        pveButton.SetActive(false);

        var lobby = Obj("LobbyPanel", canvas, active: false);
        var searching = Obj("SearchingPanel", canvas, active: false);
        Label(searching, "Text", "Searching for a room...");
        Input(lobby, "RoomNameInput", "", auto.OnRoomNameChanged);
        Input(lobby, "RoomSizeInput", "2", auto.OnRoomSizeChanged);
        Button(lobby, "DefenderButton", "Defender", auto.SetRoomClassDefender, () => searching.SetActive(true));
        Button(lobby, "MechanicButton", "Mechanic", auto.SetRoomClassMechanic, () => searching.SetActive(true));
        Button(lobby, "CancelButton", "Cancel", auto.MatchmakingCancel);
        var defender = new[] { Obj("DefenderHighlight", lobby, active: false), Obj("DefenderCheck", lobby, active: false) };
        var mechanic = new[] { Obj("MechanicHighlight", lobby, active: false), Obj("MechanicCheck", lobby, active: false) };

        var waiting = Obj("WaitingPanel", canvas, active: false);
        var players = Obj("PlayerList", waiting);
        var open = Obj("RoomOpenToggle", waiting).AddComponent<Toggle>();
        open.onValueChanged.AddListener(room.RoomIsOpenInput);
        Label(open.gameObject, "Label", "Room stays open");
        Button(waiting, "BackButton", "Back", room.BackOnClick);
        var full = Obj("FullRoomPanel", canvas, active: false);
        Label(full, "Text", "Room full, the game starts");

        auto.Set("lobbyConnnectButton", lobbyButton).Set("pveConnnectButton", pveButton).Set("lobbyPanel", lobby)
            .Set("mainPanel", main).Set("playerNameInput", nameInput).Set("Defender", defender).Set("Mechanic", mechanic);
        room.Set("multiPlayerSceneIndex", 1).Set("searchingPanel", searching).Set("waitingPanel", waiting)
            .Set("fullRoomPanel", full).Set("playersContainer", players.transform).Set("playerListingPrefab", PlayerListing);
        room.roomIsOpenInput = open.isOn;
        room.startAnimationTime = 3f;
    }
}
