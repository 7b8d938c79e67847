/*
 * Builds in code the scene and the prefabs that EngineLoop hands out. Register maps the scene name
 * to Build and each resource path to a factory; it has to run before the scene is loaded, as
 * Program does. Each factory builds an object tree with the Node, Add, Label, Button and Window
 * helpers and returns its root. While building, the factory wires the new children into the fields
 * of the view component, so the views find their parts without a scene file.
 */
using CMD;
using UnityEngine;

/// <summary>
/// Builds in code what Unity would load from the project: the start scene (Game and the
/// GameSequent splash) and the prefabs the client loads by path. Art is a blank placeholder.
/// </summary>
public static class StartScene
{
    public const string NAME = "Start";

    public static void Register()
    {
        EngineLoop.RegisterScene(NAME, Build);
        // Textures are 1x1 Texture2D objects named after what they stand for.
        EngineLoop.RegisterResource("UI/Texture/Logo/Logo", () => Blank("Logo"));
        // A one-sample, one-channel clip at 44100 Hz.
        EngineLoop.RegisterResource("Audio/City/audio_Login", () => AudioClip.Create("audio_Login", 1, 1, 44100, false));
        EngineLoop.RegisterResource("UI/Prefab/UI_GameInit_Prefab", LoginView);
        EngineLoop.RegisterResource("UI/Prefab/UI_Announcement", Announcement);
        EngineLoop.RegisterResource("UI/Prefab/UI_Select_Server", SelectServer);
        EngineLoop.RegisterResource("UI/Prefab/UI_UserAgreements", UserAgreements);
        EngineLoop.RegisterResource("UI/Prefab/UI_Command_Prefab", Command);
    }

    static void Build()
    {
        new GameObject("Game").AddComponent<Game>();
        GameObject root = new GameObject("SplashRoot");
        UITexture splash = Add<UITexture>("Splash", root);
        splash.mainTexture = Blank("Splash");
        // SplashRoot and Splash are set after AddComponent returns.
        GameSequent sequent = new GameObject("GameSequent").AddComponent<GameSequent>();
        sequent.SplashRoot = root;
        sequent.Splash = splash;
    }

    static Texture Blank(string name)
    {
        return new Texture2D(1, 1) { name = name };
    }

    /// <summary>
    /// A null parent leaves the object at the scene root. active false deactivates it at once; this
    /// is used for parts that start hidden, such as the server item template.
    /// </summary>
    static GameObject Node(string name, GameObject parent, bool active = true)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.parent = parent.transform;
        }
        go.SetActive(active);
        return go;
    }

    static T Add<T>(string name, GameObject parent, bool active = true) where T : Component
    {
        return Node(name, parent, active).AddComponent<T>();
    }

    static UILabel Label(string name, GameObject parent, string text = "")
    {
        UILabel label = Add<UILabel>(name, parent);
        label.text = text;
        return label;
    }

    // A clickable sprite with a caption under it.
    static GameObject Button(string name, GameObject parent, out UILabel caption, string text = "", bool active = true)
    {
        // Each button is one object holding a sprite, a BoxCollider that takes clicks, and a child
        // label named "Label".
        GameObject go = Node(name, parent, active);
        go.AddComponent<UISprite>();
        go.AddComponent<BoxCollider>();
        caption = Label("Label", go, text);
        return go;
    }

    static GameObject Button(string name, GameObject parent, string text = "", bool active = true)
    {
        // The caption label is discarded.
        return Button(name, parent, out _, text, active);
    }

    static GameObject Window(string name)
    {
        // Windows are root objects with a background sprite.
        GameObject go = Node(name, null);
        go.AddComponent<UISprite>();
        return go;
    }

    static void CloseButton(GameObject window)
    {
        // The close button's UIClose hides the window passed in.
        Button("BtnClose", window, "Close").AddComponent<UIClose>().m_kWindow = window;
    }

    static Object LoginView()
    {
        // Every child is stored in the UILoginViewNew field for its role, so the view reaches its
        // parts only through these references.
        GameObject go = Node("UI_GameInit_Prefab", null);
        UILoginViewNew view = go.AddComponent<UILoginViewNew>();
        view.m_kLogo = Add<UITexture>("Logo", go);
        view.m_kLblNotice = Label("Notice", go);
        view.m_kLabInitInfo = Label("InitInfo", go);
        view.m_kSliderLoading = Add<UISlider>("Loading", go);
        view.m_kLblPkgVer = Label("PkgVer", go);
        view.m_kLblRevision = Label("Revision", go);

        view.m_kLoginRoot = Node("LoginRoot", go);
        // The login button locks through its texture and collider.
        view.m_kBtnLogin = Node("BtnLogin", view.m_kLoginRoot);
        view.m_kBtnLogin.AddComponent<UITexture>();
        view.m_kBtnLogin.AddComponent<BoxCollider>();
        view.m_kLblEnter = Label("Label", view.m_kBtnLogin);
        // The server button's caption is written straight into m_kLabSelectServerName through the
        // out parameter.
        view.m_kBtnSelectServer = Button("BtnServer", view.m_kLoginRoot, out view.m_kLabSelectServerName);

        // The QQ and WeChat login buttons sit under a root that starts inactive.
        view.m_kYingyongbaoRoot = Node("YingyongbaoRoot", go, false);
        view.m_kQQLogin = Button("BtnQQ", view.m_kYingyongbaoRoot, "QQ");
        view.m_kWinXinLogin = Button("BtnWeChat", view.m_kYingyongbaoRoot, "WeChat");
        view.m_kLogoff = Button("BtnLogoff", go, out view.m_kLblLogoff);
        view.m_kBtnAnnouncement = Button("BtnAnnouncement", go, out view.m_kLblAnnoucement1);
        view.m_kBtnAnnouncement2 = Button("BtnAnnouncement2", go, out view.m_kLblAnnoucement2);

        view.m_kRootUserAgreement = Node("Agreement", go);
        view.m_kToggleUserAgreement = Add<UIToggle>("Toggle", view.m_kRootUserAgreement);
        // The agreement toggle starts on. The sprite and collider make it clickable; ScreenText
        // lists the object both as a sprite and as a toggle.
        view.m_kToggleUserAgreement.value = true;
        view.m_kToggleUserAgreement.gameObject.AddComponent<UISprite>();
        view.m_kToggleUserAgreement.gameObject.AddComponent<BoxCollider>();
        view.m_kBtnUserAgreement = Button("BtnAgreement", view.m_kRootUserAgreement, out view.m_kLblUserAgreement);

        view.m_kFxCircle = Add<UISprite>("FxCircle", go, false).gameObject;

        // The message box starts hidden, and so does the upgrade reward inside it.
        view.m_kMsgBox = Node("MsgBox", go, false);
        view.m_kMsgBox.AddComponent<UISprite>();
        view.m_kLabMsgBox = Label("Text", view.m_kMsgBox);
        view.m_kBtnConfirm = Button("BtnConfirm", view.m_kMsgBox, out view.m_kLblConfirm);
        view.m_kUpgradeReward = Node("UpgradeReward", view.m_kMsgBox, false);
        view.m_kLabUpgradeRewardNum = Label("Text", view.m_kUpgradeReward);
        return go;
    }

    static Object Announcement()
    {
        GameObject go = Window("UI_Announcement");
        UIAnnouncement announcement = go.AddComponent<UIAnnouncement>();
        announcement.m_kLblTitle = Label("Title", go);
        announcement.m_kLblContent = Label("Content", go);
        CloseButton(go);
        return go;
    }

    static Object SelectServer()
    {
        GameObject go = Window("UI_Select_Server");
        UISelectServer list = go.AddComponent<UISelectServer>();
        list.m_kGrid = Node("Grid", go).transform;
        // An inactive template. UISelectServer clones it once for each server under Grid and
        // activates every clone.
        list.m_kItem = Button("Item", go, "", false);
        return go;
    }

    static Object UserAgreements()
    {
        GameObject go = Window("UI_UserAgreements");
        Label("Title", go, "User Agreement");
        Label("Text", go, "By playing you agree to the terms of service and the privacy policy of this game.");
        CloseButton(go);
        return go;
    }

    static Object Command()
    {
        GameObject go = Window("UI_Command_Prefab");
        // The command window carries a CommandHelper and a title.
        go.AddComponent<CommandHelper>();
        Label("Title", go, "Command");
        return go;
    }
}
