// Part of the host (the start): builds the server lobby of scene "StartMenu" in code (see SCENES.md).
using UnityEngine;
using static SceneBuilder;

/// <summary>
/// Builds the server lobby panel under the given root and returns it inactive. The panel holds a
/// ServerLobby with a NetworkView, eight player-slot toggles, three row templates (own, foreign and
/// computer), a chat, map and mission popups, and start and leave buttons. Each control reports
/// through a named callback on ServerLobby or ComputerPRowHandler, and ServerLobby receives each
/// part through Set by field name. The startMenu argument is passed only to the leave button.
/// </summary>
public static class LobbyScene
{
    // the lobby panel (inactive until a server is started or joined)
    public static GameObject Build(GameObject root, GameObject startMenu)
    {
        GameObject lobby = Obj("ServerLobby", root, false);
        lobby.AddComponent<NetworkView>();
        ServerLobby serverLobby = lobby.AddComponent<ServerLobby>();
        // NetworkMaster.Instance is read when Build runs, so the lobby keeps whatever instance
        // exists at that moment.
        Set(serverLobby, "networkMaster", NetworkMaster.Instance);

        // the eight player slots: open / closed / computer, and the slot's frame
        GameObject slots = Obj("PlayerSlots", lobby);
        // Slots are numbered 1 to 8. Each toggle passes its slot number as text, so slot 3 calls
        // OnSlotTypeChange with "3". The sprite list cycles open, closed and computer in that
        // order.
        for (int i = 1; i <= 8; i++)
        {
            GameObject type = Obj("PlayerSlot" + i + "Type", slots);
            type.AddComponent<BoxCollider>();
            UIToggleSpriteList list = type.AddComponent<UIToggleSpriteList>();
            Set(list, "spriteNameList", new[] { "SlotOpen", "SlotClosed", "SlotComputer" });
            Set(list, "indicator", type.AddComponent<UISprite>());
            Set(list, "triggerTarget", lobby);
            Set(list, "triggerFunctionName", "OnSlotTypeChange");
            Set(list, "triggerFunctionParameter", i.ToString());
            // The frame sprite is a sibling under PlayerSlots, not a child of the type toggle.
            SpriteWidget(slots, "PlayerSlot" + i + "BG", "frame_3px");
        }
        Set(serverLobby, "playerSlots", slots);

        // the row of the local player
        GameObject row = Obj("PlayerRow", lobby, false);
        Label(row, "LabelPlayerName", string.Empty);
        // The colour choices are PlayerMaterial.validColors, the same names the player materials
        // use. Team offers "-" and 1 to 4, and spawn offers 1 to 8.
        Popup(row, "PopupList PlayerColor", serverLobby, "OnPlayerColorChange", PlayerMaterial.validColors);
        Popup(row, "PopupList PlayerTeam", serverLobby, "OnPlayerTeamChange", "-", "1", "2", "3", "4");
        Popup(row, "PopupList PlayerSpawn", serverLobby, "OnPlayerSpawnChange", "1", "2", "3", "4", "5", "6", "7", "8");
        Toggle(row, "CBPlayerReady", serverLobby, "OnTogglePlayerReady");
        Set(serverLobby, "playerRowDummy", row);

        // the row of another player (and of a computer, on a client): labels only
        GameObject foreign = Obj("PlayerRowForeign", lobby, false);
        Label(foreign, "LabelPlayerName", string.Empty);
        // The foreign row shows values only: a localized colour label starting at defaultColor,
        // team "-" and spawn "0".
        LocLabel(foreign, "LabelPlayerColor", PlayerMaterial.defaultColor);
        Label(foreign, "LabelPlayerTeam", "-");
        Label(foreign, "LabelPlayerSpawn", "0");
        // This toggle has no callback, so it only displays another player's ready state.
        Toggle(foreign, "CBPlayerReady", null, null);
        Set(serverLobby, "playerRowDummyForeign", foreign);

        // the row of a computer player on the server
        GameObject computer = Obj("PlayerRowComputer", lobby, false);
        ComputerPRowHandler handler = computer.AddComponent<ComputerPRowHandler>();
        Set(handler, "serverlobby", serverLobby);
        // The difficulty choices appear in the order Pirate, Easy, Normal, Hard.
        Popup(computer, "PopupList Difficulty", handler, "OnDifficultyChange", "Pirate", "Easy", "Normal", "Hard");
        Popup(computer, "PopupList PlayerColor", handler, "OnColorChange", PlayerMaterial.validColors);
        Popup(computer, "PopupList PlayerTeam", handler, "OnTeamChange", "-", "1", "2", "3", "4");
        Popup(computer, "PopupList PlayerSpawn", handler, "OnSpawnChange", "1", "2", "3", "4", "5", "6", "7", "8");
        Set(serverLobby, "playerRowDummyComputer", computer);

        // the lobby chat and its input
        GameObject chatGo = Obj("Chat", lobby);
        chatGo.AddComponent<NetworkView>();
        Chat chat = chatGo.AddComponent<Chat>();
        Set(chat, "outputLabel", Label(chatGo, "LabelChat", string.Empty));
        Set(chat, "outputScrollPanel", chatGo.AddComponent<UIScrollView>());
        // The input is kept in a local because Chat takes the UIInput and ServerLobby takes its
        // GameObject.
        UIInput input = InputField(chatGo, "InputChat", chat, "OnNewMessage");
        Set(chat, "inputInput", input);
        Set(serverLobby, "lobbyChat", chat);
        Set(serverLobby, "inputInput", input.gameObject);

        // map and mission choice
        UIPopupList map = Popup(lobby, "PopupList Map", serverLobby, "OnMapChange");
        Label(map.gameObject, "LabelMapDesc", string.Empty);
        Obj("MapImg", map.gameObject).AddComponent<UITexture>();
        Set(serverLobby, "popupMap", map.gameObject);
        // A blank 150 by 60 texture named MapDefault is the lobby's default map image.
        Texture2D mapDefault = new Texture2D(150, 60);
        mapDefault.name = "MapDefault";
        Set(serverLobby, "mapDefaultTex", mapDefault);
        // The mission popup starts with no items.
        UIPopupList mission = Popup(lobby, "PopupList Mission", serverLobby, "OnMissionChange");
        Set(serverLobby, "plMission", mission);
        Set(serverLobby, "labMissionDesc", Label(lobby, "LabelMissionDesc", string.Empty));

        // start the game (the server only) and leave
        GameObject start = Button(lobby, "BtnStartGame").gameObject;
        // Both buttons receive the lobby GameObject, not the ServerLobby component.
        Set(start.AddComponent<BtnStartGame>(), "serverLobby", lobby);
        Set(serverLobby, "btnStartServer", start);
        GameObject leave = Button(lobby, "BtnLeaveServer").gameObject;
        BtnLeaveServer leaveServer = leave.AddComponent<BtnLeaveServer>();
        Set(leaveServer, "serverLobby", lobby);
        Set(leaveServer, "startMenu", startMenu);

        return lobby;
    }
}
