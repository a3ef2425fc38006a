// The host's part, standing in for the Unity scene: builds in code what the Unity scene holds (canvas, event system,
// error dialog, slideshow, every screen with its UI parts, the references between screens, the listeners bound in the
// inspector and the helpers), then activates it as a loaded scene does. Missing art is a blank placeholder.
// Names: a screen's GameObject is its class name (LicensesScreen, UserLicensesScreen, SingleResultScreen and
// HowToScreen for the second copies), a part is "Screen.field", a button without a field is "Screen.Method".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cavern.Input;
using LorbeRen.Unity;
using PelroTix.UI;
using PelroTix.UI.Helpers;
using PelroTix.UI.Subscreens;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace PelroTix.Example;

/// <summary>The scene of the app, built in code. Build it after setting Host.DataPath and the screen size.</summary>
public class Scene
{
    /// <summary>
    /// These public references give direct access to every built part without a name lookup.
    /// </summary>
    public GameObject Root;
    public Canvas Canvas, GlowCanvas, CurveCanvas;
    public EventSystem EventSystem;
    public Slideshow Slideshow;
    public ErrorDialog Dialog;
    public ProgressPanel Progress;
    public GameObject Magic;
    public Tracer Tracer;
    public VariationPoints Variation;
    public WelcomeScreen Welcome;
    public LoginScreen Login;
    /// <summary>
    /// Three screens share LongTextScreen and two share GettingStartedScreen. Separate fields and
    /// explicit GameObject names keep the copies apart.
    /// </summary>
    public LongTextScreen Licenses, UserLicenses, SingleResult;
    public GettingStartedScreen GettingStarted, HowTo;
    public SelectLayoutScreen SelectLayout;
    public CustomLayoutScreen CustomLayout;
    public MassivelyMultichannelScreen Multichannel;
    public SelectMicrophoneScreen SelectMicrophone;
    public UmikCalibrationScreen Umik;
    public RTAScreen Rta;
    public MeasurementScreen Measurement;
    public ResultsScreen Results;
    public GenericExportScreen GenericExport;
    public SaveMeasurementScreen SaveMeasurement;
    public LoadMeasurementScreen LoadMeasurement;
    public SettingsScreen Settings;
    public UserHandlingScreen UserHandling;
    public ChangePasswordScreen ChangePassword;

    /// <summary>
    /// named holds every object made through Node under its unique name, and Find reads it. buttons
    /// maps an owner and method name to the button Btn bound to them, so Commands can press the
    /// button instead of calling the method.
    /// </summary>
    readonly Dictionary<string, GameObject> named = new Dictionary<string, GameObject>();
    readonly Dictionary<(Component, string), Button> buttons = new Dictionary<(Component, string), Button>();
    /// <summary>
    /// Current reads the Slideshow's private lastSlide field through this reflected FieldInfo.
    /// </summary>
    static readonly FieldInfo lastSlide = typeof(Slideshow).GetField("lastSlide", BindingFlags.NonPublic | BindingFlags.Instance);

    /// <summary>The screen on show (the one the slideshow moved to last).</summary>
    public Slide Current => Slideshow ? (Slide)lastSlide.GetValue(Slideshow) : null;

    /// <summary>The object of a unique name, null if there is none (or it was destroyed).</summary>
    public GameObject Find(string name) => named.TryGetValue(name, out GameObject g) && g ? g : null;

    /// <summary>The button that the scene binds to a component's method, if any.</summary>
    public Button ButtonOf(Component owner, string method) => buttons.TryGetValue((owner, method), out Button b) ? b : null;

    /// <summary>Builds and activates the scene; <paramref name="server"/> is the login screen's userHandlingPath.</summary>
    public static Scene Build(string server, bool stereoOnly = false)
    {
        var scene = new Scene();
        // A null server address becomes an empty string.
        scene.Make(server ?? string.Empty, stereoOnly);
        return scene;
    }

    /// <summary>
    /// The order matters: global objects come first, then every screen (so the fills can reference
    /// each other), then the overlays, then each screen's contents, and activation comes last.
    /// </summary>
    void Make(string server, bool stereoOnly)
    {
        // Everything is made under an inactive root, so Awake and OnEnable run only when the filled scene is activated.
        Root = new GameObject("Scene");
        Root.SetActive(false);
        Transform root = Root.transform;
        // The variation version is set before the root is activated, so it is already in place
        // when Awake runs.
        Variation = Add<VariationPoints>("VariationPoints", root);
        Variation.version = stereoOnly ? VariationPoints.MainVersion.StereoOnly : VariationPoints.MainVersion.PelroTix;
        Canvas = Add<Canvas>("Canvas", root);
        var scaler = Canvas.gameObject.AddComponent<CanvasScaler>();
        scaler.referenceResolution = new Vector2(1080, 1920);
        // A match value of .5 weighs width and height equally when the canvas scales to other
        // screen sizes.
        scaler.matchWidthOrHeight = .5f;
        Canvas.gameObject.AddComponent<PortraitHack>();
        Slideshow = Canvas.gameObject.AddComponent<Slideshow>();
        GlowCanvas = Add<Canvas>("GlowCanvas", root);
        CurveCanvas = Add<Canvas>("CurveCanvas", root);
        EventSystem = Add<EventSystem>("EventSystem", root);
        Tracer = Add<Tracer>("Tracer", root);
        // The tracer starts disabled; the hidden logo action turns it on.
        Tracer.enabled = false;

        // Screen makes each screen inactive and stretched over the whole canvas. All screens exist
        // before any is filled, because the fills set references among them.
        Welcome = Screen<WelcomeScreen>();
        Login = Screen<LoginScreen>();
        // The explicit name keeps this copy distinct from the other LongTextScreen copies, since
        // Node throws on a duplicate name.
        Licenses = Screen<LongTextScreen>("LicensesScreen");
        GettingStarted = Screen<GettingStartedScreen>();
        SelectLayout = Screen<SelectLayoutScreen>();
        CustomLayout = Screen<CustomLayoutScreen>();
        Multichannel = Screen<MassivelyMultichannelScreen>();
        SelectMicrophone = Screen<SelectMicrophoneScreen>();
        Umik = Screen<UmikCalibrationScreen>();
        Rta = Screen<RTAScreen>();
        Measurement = Screen<MeasurementScreen>();
        Results = Screen<ResultsScreen>();
        SingleResult = Screen<LongTextScreen>("SingleResultScreen");
        HowTo = Screen<GettingStartedScreen>("HowToScreen");
        GenericExport = Screen<GenericExportScreen>();
        SaveMeasurement = Screen<SaveMeasurementScreen>();
        LoadMeasurement = Screen<LoadMeasurementScreen>();
        Settings = Screen<SettingsScreen>();
        UserHandling = Screen<UserHandlingScreen>();
        ChangePassword = Screen<ChangePasswordScreen>();
        UserLicenses = Screen<LongTextScreen>("UserLicensesScreen");

        // Overlays above the screens: the progress panel, the processing animation and the message dialog
        Progress = Add<ProgressPanel>("ProgressPanel", Canvas.transform, false);
        Progress.progressOutput = Txt(Progress, "text");
        Magic = Node("Magic", Canvas.transform, false);
        // The animation child is made with Part rather than Node, so it has no lookup name.
        Part("Animation", Magic.transform).AddComponent<Image>().sprite = Art("Magic");
        Dialog = Add<ErrorDialog>("ErrorDialog", Canvas.transform, false);
        Dialog.message = Txt(Dialog, "message");
        Dialog.ok = Node(N(Dialog, "ok"), Dialog.transform);
        Dialog.yesNo = Node(N(Dialog, "yesNo"), Dialog.transform);
        void Close() => Dialog.gameObject.SetActive(false);
        // An explicit action means Btn creates no delegate, so ErrorDialog needs no OK method. The
        // button is named "ErrorDialog.OK".
        Btn(Dialog, "OK", "OK", parent: Dialog.ok.transform, action: Close);
        // The dialog closes before the continuation runs, so a dialog that the continuation opens stays open.
        Btn(Dialog, "OnYes", "Yes", N(Dialog, "Yes"), parent: Dialog.yesNo.transform, action: () => { Close(); Dialog.OnYes(); });
        Btn(Dialog, "No", "No", parent: Dialog.yesNo.transform, action: Close);
        // The slideshow starts at the welcome screen and reports errors through the message
        // dialog.
        Slideshow.scaler = scaler; Slideshow.firstSlide = Welcome; Slideshow.error = Dialog;

        MakeWelcome();
        MakeAccountScreens(server);
        MakeLayoutScreens();
        MakeMicrophoneScreens();
        MakeMeasurementScreens();
        MakeResultScreens();

        // The logo changer is made after MakeWelcome, because it looks up the registered
        // "WelcomeScreen.logo".
        var logoChanger = Variation.gameObject.AddComponent<LogoChanger>(); // The stereo-only app has its own logo
        logoChanger.logo = Find("WelcomeScreen.logo").GetComponent<Image>();
        logoChanger.newLogo = Art("StereoOnlyLogo");
        logoChanger.enabled = stereoOnly;

        // The login screen is active from the start (parked off-screen), so its Awake sets up the server address.
        Login.transform.localPosition = new Vector3(4000, 0, 0);
        Login.gameObject.SetActive(true);
        // Activating the root runs Awake and OnEnable on the active objects. The inactive screens
        // wait until they are activated themselves.
        Root.SetActive(true);
    }

    void MakeWelcome()
    {
        WelcomeScreen w = Welcome;
        w.loginScreen = Login; w.gettingStartedScreen = GettingStarted;
        w.selectLayoutScreen = SelectLayout; w.selectMicrophoneScreen = SelectMicrophone;
        w.userHandlingScreen = UserHandling; w.rtaScreen = Rta; w.loadMeasurementScreen = LoadMeasurement;
        Image logo = Add<Image>(N(w, "logo"), w.transform);
        logo.sprite = Art("Logo");
        logo.rectTransform.sizeDelta = new Vector2(600, 300);
        logo.gameObject.AddComponent<ScaleWithScreenWidth>().padding = 40;
        var hidden = logo.gameObject.AddComponent<HiddenAction>(); // Tapping the logo 8 times in 2 s starts tracing
        // An event is created only when the component left action null, so AddListener always has
        // an event to attach to.
        hidden.action ??= new UnityEvent();
        hidden.action.AddListener(() => Tracer.enabled = true);
        // Each tap on the logo button calls HiddenAction.OnClick, which counts the taps.
        logo.gameObject.AddComponent<Button>().onClick.AddListener(hidden.OnClick);
        Text version = Txt(w, "version");
        // The same Text serves as the registered node and as VersionDisplay's output.
        version.gameObject.AddComponent<VersionDisplay>().output = version;
        Button[] menu =
        {
            Btn(w, "OnNext", "Calibrate my system"),
            Btn(w, "OpenRTAScreen", "Real-time analysis"),
            Btn(w, "OpenSelectMicrophoneScreen", "Microphone check", action: () => w.OpenSelectMicrophoneScreen(true)),
            Btn(w, "OnLoadMeasurement", "Load measurement"),
            Btn(w, "OnChangePassword", "Account"),
            Btn(w, "settings", "Settings", action: () => Slideshow.Instance.NextSlide(Settings)),
        };
        foreach (Button b in menu)
            Imagize(b);
        // The exit button calls the slideshow's OnClose but sits on the welcome screen as
        // "WelcomeScreen.exit", marked as Windows-only with PlatformDependent.
        Btn(Slideshow, "OnClose", "Exit", N(w, "exit"), w.transform).gameObject.AddComponent<PlatformDependent>().platform =
            PlatformDependent.Platform.Windows;
        // Every menu label plus the version text is sized by the screen's aspect ratio.
        w.gameObject.AddComponent<TextSizeByAspectRatio>().texts = menu.Select(LabelOf).Append(version).ToArray();
    }

    void MakeAccountScreens(string server)
    {
        LoginScreen l = Login;
        // userHandlingPath receives the --server address from the command line.
        l.previousScreen = Welcome; l.licenses = Licenses; l.userHandlingPath = server; l.progressor = Progress;
        l.eventSystem = EventSystem;
        l.username = In(l, "username");
        l.password = In(l, "password");
        l.rememberLogin = Tg(l, "rememberLogin", true);
        // The error panel starts hidden.
        l.errorPanel = Node(N(l, "errorPanel"), l.transform, false);
        Btn(l, "OnLogin", "Log in");
        Btn(l, "OnForgotPassword", "Forgot password?");
        Btn(l, "OnLicenses", "Third-party licenses");
        Back(l);
        const string licenses = "Third-party licenses\nCavern (audio library)\nSimple File Browser (file dialog)"; // The scene's text
        // Both license screens get the same text, and each goes back to the screen that opened it.
        LongText(Licenses, Login, licenses);
        LongText(UserLicenses, UserHandling, licenses);

        UserHandlingScreen u = UserHandling;
        u.previousScreen = Welcome; u.loginScreen = Login;
        u.changePasswordScreen = ChangePassword; u.licensesScreen = UserLicenses;
        Btn(u, "ChangePassword", "Change password");
        Btn(u, "ShowLicenses", "Third-party licenses");
        Btn(u, "Logout", "Log out");
        Back(u);

        ChangePasswordScreen c = ChangePassword;
        c.previousScreen = UserHandling; c.progressor = Progress; c.loginScreen = Login; c.eventSystem = EventSystem;
        c.oldPassword = In(c, "oldPassword");
        c.newPassword = In(c, "newPassword");
        c.newPasswordAgain = In(c, "newPasswordAgain");
        Btn(c, "Change", "Change password");
        Back(c);

        SettingsScreen s = Settings;
        s.previousScreen = Welcome;
        // The delay toggle starts on, as does the one on the measurement screen.
        s.measurementDelay = Tg(s, "measurementDelay", true);
        Btn(s, "OnSave", "Save");
        Back(s);
    }

    void MakeLayoutScreens()
    {
        // The getting-started screen goes back to the welcome screen and forward to layout
        // selection, with two videos.
        Videos(GettingStarted, Welcome, SelectLayout, "Getting started", "Placing the microphone");

        SelectLayoutScreen s = SelectLayout;
        s.previousScreen = GettingStarted; s.customLayoutScreen = CustomLayout;
        s.massivelyMultichannelScreen = Multichannel; s.loginScreen = Login; s.selectMicrophoneScreen = SelectMicrophone;
        s.layouts = Dd(s, "layouts");
        // List and Item are unregistered parts, and the 600×80 Item is the prototype the dropdown
        // list uses for its rows.
        var list = Part("List", s.layouts.transform).AddComponent<HapticDropdown>(); // The scrolled list of options
        list.prototype = Part("Item", list.transform).GetComponent<RectTransform>();
        list.prototype.sizeDelta = new Vector2(600, 80);
        Btn(s, "OnNext", "Next");
        Back(s);

        CustomLayoutScreen c = CustomLayout;
        c.previousScreen = SelectLayout; c.selectMicrophoneScreen = SelectMicrophone; c.loginScreen = Login;
        c.center = Tg(c, "center");
        c.fronts = Tg(c, "fronts");
        c.wides = Tg(c, "wides");
        c.sides = Tg(c, "sides");
        c.rears = Tg(c, "rears");
        c.topFronts = Tg(c, "topFronts");
        c.topFrontsUpfiring = Tg(c, "topFrontsUpfiring");
        c.topSides = Tg(c, "topSides");
        c.topSidesUpfiring = Tg(c, "topSidesUpfiring");
        c.topRears = Tg(c, "topRears");
        c.topRearsUpfiring = Tg(c, "topRearsUpfiring");
        c.lfe = Tg(c, "lfe");
        c.centerHeight = Tg(c, "centerHeight");
        c.voiceOfGod = Tg(c, "voiceOfGod");
        // A base toggle switches its upfiring toggle off with it; an upfiring toggle switches its base on.
        (Toggle, Toggle)[] pairs = { (c.topFronts, c.topFrontsUpfiring), (c.topSides, c.topSidesUpfiring), (c.topRears, c.topRearsUpfiring) };
        foreach ((Toggle main, Toggle up) in pairs)
        {
            // The new toggle value is ignored; each listener passes the partner toggle to the
            // screen's method. Every loop iteration captures its own pair of toggles.
            main.onValueChanged.AddListener(_ => c.UpfiringBaseChanged(up));
            up.onValueChanged.AddListener(_ => c.UpfiringChanged(main));
        }
        Btn(c, "OnNext", "Next");
        Back(c);

        MassivelyMultichannelScreen m = Multichannel;
        m.previousScreen = SelectLayout; m.nextScreen = SelectMicrophone;
        m.selector = Dd(m, "selector");
        Btn(m, "OnNext", "Next");
        Back(m);
    }

    void MakeMicrophoneScreens()
    {
        SelectMicrophoneScreen s = SelectMicrophone;
        s.usesMicrophone = true;
        s.previousScreen = Welcome; // Where a microphone check returns to; the calibration flow goes back to the layouts
        s.umikCalibrationScreen = Umik; s.selectLayoutScreen = SelectLayout; s.measurementScreen = Measurement;
        s.microphones = Dd(s, "microphones");
        // Each change of the microphone selection calls OnMicrophoneChanged.
        s.microphones.onValueChanged.AddListener(s.OnMicrophoneChanged);
        s.reader = Add<InputDeviceBlockReader>(N(s, "reader"), s.transform);
        // The reader starts disabled.
        s.reader.enabled = false;
        Image bar = Add<Image>(N(s, "gainBar"), s.transform);
        bar.rectTransform.sizeDelta = new Vector2(800, 40);
        // The gain bar reads from the same reader and sizes the image made just above.
        s.gainBar = bar.gameObject.AddComponent<GainBar>();
        s.gainBar.reader = s.reader;
        s.gainBar.gainBar = bar.rectTransform;
        Image dial = Part("Dial", bar.transform).AddComponent<Image>();
        dial.color = new Color(.2f, .8f, 1);
        dial.rectTransform.sizeDelta = new Vector2(20, 60);
        s.gainBar.dial = dial.rectTransform;
        s.gainBar.glowCanvas = GlowCanvas;
        // The select panel starts visible and the loaded panel hidden, so only one of the two
        // shows at first.
        s.calibrationSelectPanel = Node(N(s, "calibrationSelectPanel"), s.transform);
        Btn(s, "LoadCalibrationFile", "Load calibration file", parent: s.calibrationSelectPanel.transform);
        Btn(s, "LoadUMIKCalibration", "UMIK calibration", parent: s.calibrationSelectPanel.transform);
        Btn(s, "LoadACMCalibration", "ACM-1 calibration", parent: s.calibrationSelectPanel.transform);
        s.calibrationLoadedPanel = Node(N(s, "calibrationLoadedPanel"), s.transform, false);
        s.calibrationName = Txt(N(s, "calibrationName"), s.calibrationLoadedPanel.transform);
        Btn(s, "ClearCalibration", "Clear calibration", parent: s.calibrationLoadedPanel.transform);
        s.progressDisplay = Node(N(s, "progressDisplay"), s.transform);
        Txt(N(s, "progressDisplay.text"), s.progressDisplay.transform, "Step 2 of 4: microphone");
        // The screen keeps the Next button's GameObject, registered as
        // "SelectMicrophoneScreen.nextButton". A bare "click SelectMicrophoneScreen.OnNextSlide"
        // still finds it through the button map.
        s.nextButton = Btn(s, "OnNextSlide", "Next", N(s, "nextButton")).gameObject;
        // This screen's Back button calls OnPreviousSlide instead of using the Back helper.
        Btn(s, "OnPreviousSlide", "Back");

        UmikCalibrationScreen u = Umik;
        u.previousScreen = SelectMicrophone;
        u.serialNumber = In(u, "serialNumber");
        var clearer = u.serialNumber.gameObject.AddComponent<InputFieldClearer>();
        clearer.target = u.serialNumber;
        // The clear button belongs to the clearer component but sits on the screen, named
        // "UmikCalibrationScreen.clear".
        Btn(clearer, "Clear", "Clear", N(u, "clear"), u.transform);
        Btn(u, "OnNext", "Download");
        Back(u);

        RTAScreen r = Rta;
        r.usesMicrophone = true; r.previousScreen = Welcome;
        // The RTA screen's graph has one curve; the measurement screen's has two.
        Analyzer(r, 1);
        Back(r);
    }

    void MakeMeasurementScreens()
    {
        MeasurementScreen m = Measurement;
        m.usesMicrophone = true; m.previousScreen = SelectMicrophone; m.loginScreen = Login; m.resultsScreen = Results;
        m.progress = Progress; m.magic = Magic;
        m.background = Add<Image>(N(m, "background"), m.transform);
        m.background.sprite = Art("RoundedBackground");
        m.backgroundBase = Art("RoundedBackgroundBase");
        // These three colors go with the sprites set just above.
        m.backgroundNearField = new Color(.16f, .5f, .73f);
        m.backgroundMLP = new Color(.56f, .27f, .68f);
        m.backgroundReady = new Color(.15f, .68f, .38f);
        m.title = Txt(m, "title");
        m.channelName = Txt(m, "channelName");
        Analyzer(m, 2);
        m.timer = Txt(m, "timer");
        m.indicator = Add<ProgressIndicator>(N(m, "indicator"), m.transform);
        m.indicator.page = Txt(m.indicator, "page");
        Sprite done = Art("MarkerDone"), notDone = Art("Marker");
        m.indicator.markers = Enumerable.Range(0, 4).Select(i =>
        {
            Image marker = Part("Marker", m.indicator.transform).AddComponent<Image>();
            // The first marker starts as done and the other three as not done.
            marker.sprite = i == 0 ? done : notDone;
            return marker;
        }).ToArray();
        m.indicator.percentage = Txt(m.indicator, "percentage");
        m.measurementDelay = Tg(m, "measurementDelay", true);
        m.startMeasurement = Btn(m, "OnStartMeasurement", "Start measurement", N(m, "startMeasurement")).gameObject;
        // The countdown panel starts hidden, and the countdown text lives inside it.
        m.startsIn = Node(N(m, "startsIn"), m.transform, false);
        Txt(N(m, "startsIn.text"), m.startsIn.transform, "Measurement starts in");
        m.countdown = Txt(N(m, "countdown"), m.startsIn.transform);
        // The after-channel panel starts hidden; its Continue button is parented to it.
        m.afterChannelPanel = Node(N(m, "afterChannelPanel"), m.transform, false).GetComponent<RectTransform>();
        Btn(m, "OnContinue", "Continue", parent: m.afterChannelPanel);
        m.redoMeasurement = Btn(m, "OnRetry", "Measure again", N(m, "redoMeasurement"));
        // The measure-again button exists from the start but is hidden.
        m.redoMeasurement.gameObject.SetActive(false);
        Back(m);
    }

    void MakeResultScreens()
    {
        ResultsScreen r = Results;
        r.previousScreen = Measurement; r.saveMeasurementScreen = SaveMeasurement;
        r.measurementScreen = Measurement; r.genericExportScreen = GenericExport; r.howToScreen = HowTo; r.canvas = Canvas;
        r.singleFileResult = SingleResult; r.progress = Progress; r.rtaScreen = Rta;
        r.roomCurve = Graph(r, "roomCurve", 1);
        r.roomCurve.peak = 20; // As set in the inspector: the room average, leveled to 0 dB, is drawn from +20 to -30 dB
        r.mode = Add<FilteringModeSelector>(N(r, "mode"), r.transform);
        Image Pressed(Button b) => Part("Pressed", b.transform).AddComponent<Image>();
        // The mode buttons belong to the selector, so they are named
        // "ResultsScreen.mode.OnPerChannel" and so on. Each one gets a "Pressed" image child.
        r.mode.perChannelPressed = Pressed(Btn(r.mode, "OnPerChannel", "Per channel"));
        r.mode.unifiedSoundFieldPressed = Pressed(Btn(r.mode, "OnUnifiedSoundField", "Unified sound field"));
        r.mode.globalPressed = Pressed(Btn(r.mode, "OnGlobal", "Global"));
        r.formats = Dd(r, "formats");
        Btn(r, "OnExport", "Export");
        Btn(r, "OnHowTo", "How to import");
        Btn(r, "OnRTA", "Check levels");
        // The screen keeps the Save button's label as saveButtonText.
        r.saveButtonText = LabelOf(Btn(r, "OnSaveMeasurement", "Save"));
        Btn(r, "OnSaveCurveImage", "Save curve image");
        Back(r);
        // The single-result screen starts with no text and goes back to the results.
        LongText(SingleResult, Results, string.Empty);
        // The how-to screen goes back and forward to the results.
        Videos(HowTo, Results, Results, "How to import the filters", "Checking the levels");

        GenericExportScreen g = GenericExport;
        g.previousScreen = Results;
        // Each setting is a whole-number slider with a text display. Its value is set before the
        // listeners are added, so the initial value calls neither of them.
        Slider Setting(string field, float min, float max, float value, string format, int decimals = 0)
        {
            Slider slider = Sl(g, field, min, max, true);
            slider.value = value;
            var display = slider.gameObject.AddComponent<SliderValueDisplay>();
            display.slider = slider;
            display.text = format;
            display.decimals = decimals;
            display.output = Txt(N(g, field + ".display"), g.transform);
            slider.onValueChanged.AddListener(g.OnSlider);
            slider.onValueChanged.AddListener(display.UpdateValue);
            return slider;
        }
        g.maxBoost = Setting("maxBoost", 0, 20, 2, "Maximum boost: {0} dB");
        g.maxCut = Setting("maxCut", 0, 40, 4, "Maximum cut: {0} dB");
        // Gain rounding is the only setting shown with one decimal.
        g.gainRounding = Setting("gainRounding", 1, 50, 5, "Gain rounding: {0} dB", 1);
        g.numberOfBands = Setting("numberOfBands", 1, 64, 10, "Number of bands: {0}");
        g.maxQ = Setting("maxQ", 1, 50, 20, "Maximum Q: {0}");
        Btn(g, "OnExport", "Export");
        Back(g);

        SaveMeasurementScreen s = SaveMeasurement;
        s.previousScreen = Results; s.measurementScreen = Measurement;
        In(s, "fileName").onValueChanged.AddListener(s.OnTextChange);
        s.saveButton = Btn(s, "OnSave", "Save", N(s, "saveButton"));
        // The save button starts disabled; the file name field calls OnTextChange on every edit.
        s.saveButton.interactable = false;
        Back(s);

        LoadMeasurementScreen l = LoadMeasurement;
        l.previousScreen = Welcome; l.measurementScreen = Measurement; l.resultsScreen = Results;
        l.fileNames = Dd(l, "fileNames");
        // Choosing a file name calls OnLoad.
        l.fileNames.onValueChanged.AddListener(l.OnLoad);
        Btn(l, "BackupRecovery", "Share backup of the last measurement");
        Back(l);
    }

    // The analyzer part of the RTA and measurement screens
    void Analyzer(RTAScreen r, int curves)
    {
        r.averager = Add<WindowAverager>(N(r, "averager"), r.transform);
        r.description = Txt(r, "description");
        // The curves count becomes the Curve's number of curves.
        r.result = Graph(r, "result", curves);
        r.subLeveling = Tg(r, "subLeveling");
    }

    Curve Graph(Component owner, string field, int curves)
    {
        Image graphic = Add<Image>(N(owner, field), owner.transform);
        // The graph is 1000×600 and sits 200 units above its screen's center.
        graphic.rectTransform.sizeDelta = new Vector2(1000, 600);
        graphic.transform.localPosition = new Vector3(0, 200, 0);
        var curve = graphic.gameObject.AddComponent<Curve>();
        curve.graphic = graphic;
        curve.curves = curves;
        curve.newCanvas = CurveCanvas;
        curve.material = new Material { name = "CurvePixel" };
        // Six unregistered Text children serve as gain markers.
        curve.gainMarkers = Enumerable.Range(0, 6).Select(_ => Part("GainMarker", graphic.transform).AddComponent<Text>()).ToArray();
        return curve;
    }

    void Videos(GettingStartedScreen g, Slide previous, Slide next, params string[] names)
    {
        g.previousScreen = previous;
        g.nextScreen = next;
        g.video = Add<VideoPlayer>(N(g, "video"), g.transform);
        // The playback-position slider runs from 0 to 1 and is not limited to whole numbers.
        g.videoTime = Sl(g, "videoTime", 0, 1, false);
        var selector = Add<VideoSelector>(N(g, "videos"), g.transform);
        selector.names = names;
        selector.clips = names.Select(x => new VideoClip(x, 90)).ToArray(); // Placeholders: a name and a length
        selector.player = g.video;
        selector.list = Dd(selector, "list");
        // Each change of the video selection calls DropdownChanged.
        selector.list.onValueChanged.AddListener(selector.DropdownChanged);
        Btn(g, "PlayPauseVideo", "Play/pause");
        Btn(g, "Continue", "Continue");
        Back(g);
    }

    void LongText(LongTextScreen s, Slide previous, string text)
    {
        s.previousScreen = previous;
        GameObject content = Part("Content", s.transform);
        // The text goes inside the Content part, which HeightStealer sizes to it.
        s.text = Txt(N(s, "text"), content.transform, text);
        var stealer = content.AddComponent<HeightStealer>(); // The scrolled content is as high as the text
        stealer.source = s.text.rectTransform;
        stealer.extra = 40;
        Back(s);
    }

    void Imagize(Button b)
    {
        var imagizer = b.gameObject.AddComponent<ButtonImagizer>();
        imagizer.button = b;
        imagizer.text = LabelOf(b);
        // The hover and pressed parts start hidden; the unselected part starts shown.
        imagizer.hover = Part("Hover", b.transform, false);
        imagizer.pressed = Part("Pressed", b.transform, false);
        imagizer.unselected = Part("Unselected", b.transform);
        imagizer.image = Part("Icon", b.transform).AddComponent<Image>();
        // One color is used for both the text hover and the image hover.
        imagizer.hoverColor = imagizer.imageHoverColor = new Color(.2f, .8f, 1);
        imagizer.pressedColor = new Color(.1f, .4f, .5f);
    }

    T Screen<T>(string name = null) where T : Slide
    {
        // The GameObject name defaults to the type name. The screen starts inactive, and anchors
        // from 0 to 1 with a zero size stretch it over the canvas.
        var screen = Add<T>(name ?? typeof(T).Name, Canvas.transform, false);
        var rect = screen.GetComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;
        return screen;
    }

    /// <summary>
    /// Builds the "Owner.field" names. Example: N(Login, "username") gives "LoginScreen.username".
    /// </summary>
    static string N(Component owner, string field) => owner.name + "." + field;
    static Sprite Art(string name) => new Sprite { name = name };
    /// <summary>
    /// Takes the first Text under the button, inactive ones included; for buttons made by Btn this
    /// is the Label.
    /// </summary>
    static Text LabelOf(Button b) => b.GetComponentsInChildren<Text>(true)[0];

    GameObject Node(string name, Transform parent, bool active = true)
    {
        GameObject g = Part(name, parent, active);
        // Duplicate names throw while the scene is built, so every name Find can return is unique.
        if (!named.TryAdd(name, g))
            throw new InvalidOperationException("Two objects are named " + name);
        return g;
    }

    static GameObject Part(string name, Transform parent, bool active = true)
    {
        var g = new GameObject(name);
        // Passing false keeps the local layout instead of the world position. Objects made here
        // are not registered and cannot be found by name.
        g.transform.SetParent(parent, false);
        g.AddComponent<RectTransform>();
        g.SetActive(active);
        return g;
    }

    T Add<T>(string name, Transform parent, bool active = true) where T : Component => Node(name, parent, active).AddComponent<T>();

    Text Txt(string name, Transform parent, string text = "")
    {
        var t = Add<Text>(name, parent);
        t.text = text;
        return t;
    }

    Text Txt(Component owner, string field) => Txt(N(owner, field), owner.transform);
    InputField In(Component owner, string field) => Add<InputField>(N(owner, field), owner.transform);

    Toggle Tg(Component owner, string field, bool on = false)
    {
        var t = Add<Toggle>(N(owner, field), owner.transform);
        // The state is set before activation, as a starting value.
        t.isOn = on;
        return t;
    }

    Dropdown Dd(Component owner, string field)
    {
        var d = Add<Dropdown>(N(owner, field), owner.transform);
        // The caption child is where the dropdown shows the chosen item.
        d.captionText = Part("Caption", d.transform).AddComponent<Text>();
        return d;
    }

    Slider Sl(Component owner, string field, float min, float max, bool whole)
    {
        var s = Add<Slider>(N(owner, field), owner.transform);
        s.minValue = min;
        s.maxValue = max;
        s.wholeNumbers = whole;
        return s;
    }

    /// <summary>
    /// Every screen's back button calls its OnBack and is named "Screen.OnBack".
    /// </summary>
    void Back(Slide slide) => Btn(slide, "OnBack", "Back");

    /// <summary>A button named "Owner.method" (or <paramref name="name"/>) calling the owner's method (or the action).</summary>
    Button Btn(Component owner, string method, string label, string name = null, Transform parent = null, UnityAction action = null)
    {
        // Only a public method without parameters matches. Without an action, a missing method
        // throws MissingMethodException while the scene is being built.
        MethodInfo target = owner.GetType().GetMethod(method, Type.EmptyTypes);
        action ??= (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), owner, target ??
            throw new MissingMethodException(owner.GetType().Name, method));
        var b = Add<Button>(name ?? N(owner, method), parent ?? owner.transform);
        Part("Label", b.transform).AddComponent<Text>().text = label;
        b.onClick.AddListener(action);
        // The button is registered when the owner has any public member of that name, even if an
        // action replaces the call. Registration is what lets Commands press it for a bare method
        // click.
        if (owner.GetType().GetMember(method).Length != 0)
            buttons[(owner, method)] = b;
        return b;
    }
}
