// The host's part, standing in for the Unity player: sets up the engine stand-in, builds the scene (Scene.cs) and runs
// the player loop, taking typed commands from standard input, one a line (typed or piped in).
// dotnet run --project example -- --data DIR --mics DIR --server http://127.0.0.1:P [--stereo-only]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Cavern.Input;
using PelroTix.UI;
using PelroTix.UI.Helpers;
using PelroTix.UI.Subscreens;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using Object = UnityEngine.Object;

namespace PelroTix.Example;

public static class Program
{
    public static int Main(string[] args)
    {
        string data = null, mics = null, server = null;
        bool stereoOnly = false;
        // Each flag that takes a value consumes the next argument through ++i. A value flag that
        // is the last argument fails its when-guard and falls to the default case.
        for (int i = 0; i < args.Length; i++)
            switch (args[i])
            {
                case "--data" when i + 1 < args.Length: data = args[++i]; break;
                case "--mics" when i + 1 < args.Length: mics = args[++i]; break;
                case "--server" when i + 1 < args.Length: server = args[++i]; break;
                case "--stereo-only": stereoOnly = true; break;
                // An unknown argument, or a value flag with nothing after it, clears data and ends
                // the loop, so the check below prints the usage even when --data came earlier.
                // Example: "--data d --bogus" leaves data null.
                default: data = null; i = args.Length; break;
            }
        if (data == null || mics == null || server == null)
        {
            Console.Error.WriteLine("Usage: PelroTix.Example --data DIR --mics DIR --server http://127.0.0.1:PORT [--stereo-only]");
            return 1;
        }
        Host.DataPath = data;
        // The microphone folder is made absolute here, relative to the working directory at
        // startup.
        MultiplatformMicrophone.Folder = Path.GetFullPath(mics);
        // This size equals the canvas scaler's reference resolution set in Scene, so the canvas is
        // scaled 1:1.
        Host.SetScreenSize(1080, 1920);
        // Echo is on only for piped input, so a transcript shows each command above its output.
        // Typed commands are already visible on the terminal.
        var commands = new Commands(Scene.Build(server, stereoOnly), Console.Out) { Echo = Console.IsInputRedirected };
        Console.WriteLine("PelroTix example: type commands, one a line; 'help' lists them.");
        // These three frames let the newly activated scene run its first updates. They also let
        // Notice print the first screen before any command is read.
        commands.Frames(3);
        // With piped input the lines run strictly one after another, each followed by the frames
        // Run adds. No frames run between lines, because the next line is already waiting.
        if (Console.IsInputRedirected)
        {
            // Returning at once when a command quits the app skips the Host.Quit call further
            // down, since the app has already quit.
            for (string line; (line = Console.ReadLine()) != null;)
                if (!commands.Run(line))
                    return 0;
        }
        else
        { // Typed: the player keeps running frames while waiting for the next line
            // A reader thread passes lines through the blocking collection, so the main thread
            // never blocks in Console.ReadLine and frames keep running while the user types.
            var lines = new BlockingCollection<string>();
            // The thread is a background thread, so a ReadLine still blocked on it does not keep
            // the process alive after Main returns.
            new Thread(() =>
            {
                for (string line; (line = Console.ReadLine()) != null;)
                    lines.Add(line);
                // CompleteAdding at end of input makes IsCompleted true once the queue is drained,
                // which ends the loop below.
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            // TryTake without a timeout returns at once. When no line is waiting, one frame runs
            // (about 33 ms with its sleep), so the loop polls at frame rate instead of spinning.
            while (!lines.IsCompleted)
                if (lines.TryTake(out string line))
                {
                    if (!commands.Run(line))
                        return 0;
                }
                else
                    commands.Frames(1);
        }
        // This point is reached when input ends without a quit command, and the app is then quit
        // the same way 'quit' does it.
        Host.Quit();
        return 0;
    }
}

/// <summary>Runs the example's commands on a scene; the tests use it too.</summary>
public class Commands
{
    public const string Help = "Commands:\n" +
        "  click Object.Method [arg]   press a button or call a public method (e.g. click LoginScreen.OnLogin)\n" +
        "  set Object.field value      type into an input field, flip a toggle (true/false), choose a dropdown item\n" +
        "                              (its text or index), move a slider (e.g. set SelectLayoutScreen.layouts Stereo)\n" +
        "  key KeyCode                 press a key (Escape, Tab, Return...)\n" +
        "  wait seconds                run the player for a while (30 frames a second, in real time)\n" +
        "  pick path | cancel          answer the open file dialog\n" +
        "  yes | no | ok               answer the message dialog\n" +
        "  show                        print the screen on show, the open dialogs and the progress\n" +
        "  quit                        quit the app";

    /// <summary>
    /// The seen fields hold the last fault, screen, message dialog and file dialog that Notice
    /// printed. Each one is therefore printed once when it changes, not on every frame.
    /// </summary>
    readonly Scene scene;
    readonly TextWriter output;
    Exception seenException;
    string seenScreen, seenDialog, seenFileDialog;

    /// <summary>Print each command before running it (for piped sessions).</summary>
    public bool Echo { get; set; }

    public Commands(Scene scene, TextWriter output)
    {
        this.scene = scene;
        this.output = output;
    }

    /// <summary>Runs one command line, then a few frames. False once the app has quit.</summary>
    public bool Run(string line)
    {
        // Blank lines and lines starting with # return at once without running frames, so comment
        // lines in a piped script do not advance time.
        line = line.Trim();
        if (line.Length == 0 || line[0] == '#')
            return !Host.HasQuit;
        if (Echo)
            output.WriteLine("> " + line);
        // The line is split only at the first space, so the rest keeps its inner spaces. Example:
        // "set A.b Stereo 5.1" gives the words "set" and "A.b Stereo 5.1".
        string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
        try
        {
            switch (words[0].ToLowerInvariant())
            {
                case "click":
                    // click splits the rest again into the target and at most one argument. An
                    // empty target throws from inside the conditional expression.
                    string[] target = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                    Click(target.Length > 0 ? target[0] : throw new CommandException("click what?"), target.Length > 1 ? target[1] : null);
                    break;
                case "set":
                    // set keeps empty entries, so "set X.y" passes an empty value. That clears an
                    // input field, but Bool rejects it for a toggle.
                    string[] pair = rest.Split(' ', 2);
                    Set(pair[0], pair.Length > 1 ? pair[1] : string.Empty);
                    break;
                case "key":
                    // Enum.TryParse ignores case and also accepts digits. IsDefined then rejects
                    // any number that has no KeyCode name.
                    Host.PressKey(Enum.TryParse(rest, true, out KeyCode key) && Enum.IsDefined(key) ? key :
                        throw new CommandException($"no key named '{rest}'"));
                    break;
                case "wait":
                    if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds) || seconds < 0)
                        throw new CommandException("wait how many seconds?");
                    // Seconds become frames at 30 a second, rounded. Example: "wait 0.5" runs 15
                    // frames, and "wait 0.01" rounds to 0 frames.
                    Frames((int)Math.Round(seconds * 30));
                    break;
                case "pick":
                    if (rest.Length == 0)
                        throw new CommandException("pick which path?");
                    RequireFileDialog();
                    // The path is made absolute against the working directory before it is
                    // offered. A false return from Answer becomes a command error.
                    if (!FileBrowser.Answer(Path.GetFullPath(rest)))
                        throw new CommandException($"the file dialog offers no such file: {rest}");
                    break;
                case "cancel":
                    RequireFileDialog();
                    FileBrowser.Cancel();
                    break;
                case "yes":
                case "no":
                case "ok":
                    // The lower-cased word names the button to press. Answer checks that the word
                    // fits the kind of dialog that is open.
                    Answer(words[0].ToLowerInvariant());
                    break;
                case "show":
                    Show();
                    break;
                case "help":
                    output.WriteLine(Help);
                    break;
                case "quit":
                    Host.Quit();
                    break;
                default:
                    throw new CommandException($"unknown command '{words[0]}' (try help)");
            }
        }
        catch (CommandException e)
        {
            output.WriteLine("error: " + e.Message);
        }
        catch (Exception e)
        {
            // Methods called by reflection in Click wrap the app's exception in
            // TargetInvocationException. Unwrapping it prints the real type, message and throwing
            // frame.
            PrintException(e is TargetInvocationException { InnerException: Exception inner } ? inner : e);
        }
        // Frames run after every command, failed ones included. Any effect, new screen or dialog
        // is therefore printed before the next line is read.
        Frames(3);
        return !Host.HasQuit;
    }

    /// <summary>Runs frames of 1/30 s, sleeping as long so background work (server requests) goes on in real time.</summary>
    public void Frames(int count)
    {
        // The loop stops as soon as the app quits, so no frame runs after quitting.
        for (int i = 0; i < count && !Host.HasQuit; i++)
        {
            // The app advances 1/30 s of game time per frame, and the sleep lets about the same
            // real time pass. Server replies and other real-time work therefore keep pace with the
            // frame count.
            Host.Frame(1 / 30f);
            Thread.Sleep(33);
            // Notice runs after every frame, so a screen or dialog that shows for at least one
            // frame is printed even when it closes within the same command.
            Notice();
        }
    }

    /// <summary>Prints what changed: a fault, the screen on show, a message dialog or a file dialog opening.</summary>
    void Notice()
    {
        // The comparison is by reference. An exception that stays in Host.LastException over many
        // frames is printed only once.
        if (Host.LastException is Exception e && e != seenException)
        {
            seenException = e;
            PrintException(e);
        }
        // After quitting, "the app has quit" prints once, because clearing seenScreen makes later
        // calls skip it. Nothing prints if no screen was ever seen.
        if (Host.HasQuit)
        {
            if (seenScreen != null)
                output.WriteLine("the app has quit");
            seenScreen = null;
            return;
        }
        // The Unity bool test on scene.Dialog is false for a missing or destroyed dialog. The
        // dialog's own activeSelf then decides whether it counts as open.
        string screen = scene.Current?.name, dialog = scene.Dialog && scene.Dialog.gameObject.activeSelf ? DialogLine() : null,
            file = FileBrowser.IsOpen ? FileDialogLine() : null;
        // The assignment inside the condition records every change but prints only a non-null
        // value. Closing a dialog resets the seen value, so the same dialog opened again prints
        // again.
        if (screen != seenScreen && (seenScreen = screen) != null)
            output.WriteLine("screen: " + screen);
        if (dialog != seenDialog && (seenDialog = dialog) != null)
            output.WriteLine(dialog);
        if (file != seenFileDialog && (seenFileDialog = file) != null)
            output.WriteLine(file);
    }

    void PrintException(Exception e)
    {
        // The first stack-trace line is the innermost frame, where the exception was thrown.
        // StackTrace is null for an exception that was never thrown, and then no location is
        // added.
        string where = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
        output.WriteLine($"exception: {e.GetType().Name}: {e.Message}" + (where != null ? $" ({where})" : string.Empty));
    }

    /// <summary>
    /// An active yesNo group marks the dialog as a question; otherwise only ok applies. Answer uses
    /// the same test.
    /// </summary>
    string DialogLine() => $"dialog: \"{scene.Dialog.message.text}\" " + (scene.Dialog.yesNo.activeSelf ? "[yes/no]" : "[ok]");

    /// <summary>
    /// The suggested file name and the filters are shown too, so a session can see which kind of
    /// file the dialog expects.
    /// </summary>
    static string FileDialogLine() => $"file dialog: {FileBrowser.Title}" +
        (string.IsNullOrEmpty(FileBrowser.InitialFilename) ? string.Empty : $" \"{FileBrowser.InitialFilename}\"") +
        (FileBrowser.Filters.Length == 0 ? string.Empty : " filters: " + string.Join(", ", FileBrowser.Filters.Select(x => x.ToString()))) +
        " [pick PATH/cancel]";

    static void RequireFileDialog()
    {
        if (!FileBrowser.IsOpen)
            throw new CommandException("no file dialog is open");
    }

    /// <summary>The object of a name, or the value of a field or property along a dotted path from one.</summary>
    public object Resolve(string path)
    {
        // An exact registered name wins first, so the "Screen.field" and "Screen.Method" names
        // from Scene resolve straight to their GameObjects.
        if (scene.Find(path) is GameObject found)
            return found;
        // Otherwise the last dot splits the name into an owner path and a member, and the owner is
        // resolved recursively. Example: "A.b.c" first tries that exact name, then member c of
        // whatever "A.b" resolves to.
        int dot = path.LastIndexOf('.');
        // A name with no dot, or one starting with a dot, that is not registered resolves to null.
        if (dot <= 0)
            return null;
        object owner = Resolve(path[..dot]);
        string member = path[(dot + 1)..];
        foreach (Component c in Components(owner))
        {
            // A public instance field is tried first, then a public parameterless property, on
            // each component of the owner's own GameObject. The first non-null value wins.
            object value = c.GetType().GetField(member)?.GetValue(c) ?? c.GetType().GetProperty(member, Type.EmptyTypes)?.GetValue(c);
            if (value is not null)
                return value is Object o && !o ? null : value;
        }
        return null;
    }

    /// <summary>
    /// GetComponentsInChildren with true also finds inactive objects, and the filter keeps only the
    /// components on g itself, not those on its children.
    /// </summary>
    static IEnumerable<Component> Components(object o) => o switch
    {
        GameObject g => g.GetComponentsInChildren<Component>(true).Where(c => c.gameObject == g),
        Component c => new[] { c },
        _ => Enumerable.Empty<Component>()
    };

    /// <summary>
    /// A component of the wanted type is returned as it is. Otherwise the type is looked up on the
    /// GameObject of the owner's first component, so both a GameObject and a sibling component lead
    /// to the part.
    /// </summary>
    static Component Part(object o, Type type) => o is Component c && type.IsInstanceOfType(c) ? c :
        Components(o).FirstOrDefault()?.gameObject.GetComponent(type);

    static T Part<T>(object o) where T : Component => (T)Part(o, typeof(T));

    /// <summary>
    /// A bare target is first tried as a button. Example: "click LoginScreen.OnLogin" finds the
    /// button that Scene registered under that name and presses it. Otherwise a public method is
    /// looked up on the owner's components.
    /// </summary>
    void Click(string target, string arg)
    {
        if (arg == null && Part<Button>(Resolve(target)) is Button button)
        {
            Press(button, target);
            return;
        }
        int dot = target.LastIndexOf('.');
        object owner = dot > 0 ? Resolve(target[..dot]) : null;
        if (owner == null)
            throw new CommandException($"no object named '{(dot > 0 ? target[..dot] : target)}'");
        string name = target[(dot + 1)..];
        foreach (Component c in Components(owner))
            foreach (MethodInfo method in c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                ParameterInfo[] parameters = method.GetParameters();
                // Methods are matched by name and by parameter count: none without an argument,
                // one with it. The first match in reflection order is used.
                if (method.Name != name || parameters.Length != (arg == null ? 0 : 1))
                    continue;
                // A method that Scene bound to a button is pressed through that button when called
                // bare, so the on-screen and enabled checks apply. With an argument the method is
                // invoked directly, but only while its button, if it has one, is on screen.
                Button bound = scene.ButtonOf(c, name);
                if (arg == null && bound)
                    Press(bound, target);
                else if (bound && !bound.gameObject.activeInHierarchy)
                    throw new CommandException($"{target} is not on screen");
                else
                {
                    // Modal still checks the screen and any open dialog before a direct call.
                    Modal(c);
                    // Invoking with null passes no arguments. A single argument is first converted
                    // from text by Argument.
                    method.Invoke(c, arg == null ? null : new[] { Argument(arg, parameters[0].ParameterType) });
                }
                return;
            }
        // This is reached only after the owner was found, which needs a dot, so target[..dot] is
        // valid here.
        throw new CommandException($"'{name}' is not a public method of {target[..dot]}" + (arg == null ? " without arguments" : " with one argument"));
    }

    void Press(Button button, string name)
    {
        // Modal runs first, so a covering dialog reports itself instead of a vaguer "not on
        // screen".
        Modal(button);
        if (!button.gameObject.activeInHierarchy)
            throw new CommandException($"{name} is not on screen");
        if (!button.interactable)
            throw new CommandException($"{name} is disabled");
        // onClick.Invoke calls the listeners directly, without any pointer events.
        button.onClick.Invoke();
    }

    /// <summary>An open dialog covers the screen: only its own buttons take clicks. A part of another screen is off screen.</summary>
    void Modal(Component target)
    {
        // Searching parents with true includes inactive ones, so a part of any screen traces back
        // to its Slide. Parts outside every Slide, such as the overlays, skip this check.
        if (target.GetComponentInParent<Slide>(true) is Slide slide && slide != scene.Current)
            throw new CommandException($"{slide.name} is not on screen");
        if (FileBrowser.IsOpen)
            throw new CommandException("the file dialog is open: pick a path or cancel");
        // Parts of the open dialog itself pass this check, so its ok, yes and no buttons can still
        // be pressed.
        if (scene.Dialog && scene.Dialog.gameObject.activeSelf && target.GetComponentInParent<ErrorDialog>(true) != scene.Dialog)
            throw new CommandException("the message dialog is open: answer it first (" + (scene.Dialog.yesNo.activeSelf ? "yes/no)" : "ok)"));
    }

    /// <summary>
    /// Text is converted in this order: string as it is, bool words, enum names in any case, scene
    /// objects by name, and then Convert.ChangeType with the invariant culture. Example: "2.5" for
    /// a float parameter gives 2.5.
    /// </summary>
    object Argument(string text, Type type)
    {
        if (type == typeof(string))
            return text;
        if (type == typeof(bool))
            return Bool(text);
        if (type.IsEnum)
            return Enum.TryParse(type, text, true, out object value) ? value : throw new CommandException($"'{text}' is not a {type.Name}");
        if (typeof(Object).IsAssignableFrom(type))
        {
            object o = Resolve(text);
            // A GameObject parameter takes the resolved object, or the GameObject of a resolved
            // component. A component parameter takes that type from the resolved object's
            // GameObject.
            object found = type == typeof(GameObject) ? o as GameObject ?? (o as Component)?.gameObject : Part(o, type);
            return found ?? throw new CommandException($"no {type.Name} named '{text}'");
        }
        try
        {
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
        {
            throw new CommandException($"'{text}' is not a {type.Name}");
        }
    }

    /// <summary>
    /// Four spellings are accepted each way, in any case. Anything else, the empty string included,
    /// is an error.
    /// </summary>
    static bool Bool(string text) => text.ToLowerInvariant() switch
    {
        "true" or "on" or "1" or "yes" => true,
        "false" or "off" or "0" or "no" => false,
        _ => throw new CommandException($"'{text}' is not true or false")
    };

    void Set(string target, string value)
    {
        object o = Resolve(target) ?? throw new CommandException($"no object named '{target}'");
        var selectable = Part<Selectable>(o);
        // Buttons are Selectables too, but they are refused here because click handles them.
        if (selectable is null || selectable is Button)
            throw new CommandException($"{target} is not an input field, toggle, dropdown or slider");
        Modal(selectable);
        if (!selectable.gameObject.activeInHierarchy)
            throw new CommandException($"{target} is not on screen");
        if (!selectable.interactable)
            throw new CommandException($"{target} is disabled");
        // Selecting the part mirrors a user focusing it. Describe then marks an input field as
        // "(focused)".
        if (EventSystem.current)
            EventSystem.current.SetSelectedGameObject(selectable.gameObject);
        switch (selectable)
        {
            case InputField field:
                field.text = value;
                break;
            case Toggle toggle:
                toggle.isOn = Bool(value);
                break;
            case Dropdown dropdown:
                // A case-insensitive match on the item text is tried first, then a number within
                // range as an index. Example: with items "Stereo" and "5.1", "stereo" gives 0, "1"
                // gives 1 and "7" is an error.
                int index = dropdown.options.FindIndex(x => string.Equals(x.text, value, StringComparison.OrdinalIgnoreCase));
                if (index < 0 && (!int.TryParse(value, out index) || index < 0 || index >= dropdown.options.Count))
                    throw new CommandException($"{target} has no item '{value}'");
                dropdown.value = index;
                break;
            case Slider slider:
                // The invariant culture makes "0.5" parse the same way on any system locale.
                slider.value = float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float number) ? number :
                    throw new CommandException($"'{value}' is not a number");
                break;
        }
    }

    void Answer(string answer)
    {
        if (!scene.Dialog || !scene.Dialog.gameObject.activeSelf)
            throw new CommandException("no message dialog is open");
        bool question = scene.Dialog.yesNo.activeSelf;
        // Example: a question dialog with "ok" gives true == true and is refused; a plain dialog
        // with "yes" gives false == false and is refused too.
        if (question == (answer == "ok"))
            throw new CommandException(question ? "the dialog asks a question: answer yes or no" : "the dialog only has ok");
        // The buttons are found by their registered names. "ErrorDialog.Yes" is the name Scene
        // gives explicitly, while "ErrorDialog.OK" and "ErrorDialog.No" are the default names Btn
        // builds.
        Press(Part<Button>(scene.Find(answer == "yes" ? "ErrorDialog.Yes" : answer == "no" ? "ErrorDialog.No" : "ErrorDialog.OK")), answer);
    }

    /// <summary>Prints the screen on show with its texts and inputs, then the progress and the open dialogs.</summary>
    public void Show()
    {
        Slide screen = scene.Current;
        output.WriteLine("screen: " + (screen ? screen.name : "(none)"));
        if (screen)
            foreach (Component c in screen.GetComponentsInChildren<Component>())
                Describe(c);
        if (scene.Progress && scene.Progress.gameObject.activeInHierarchy)
            output.WriteLine($"progress: \"{scene.Progress.progressOutput.text}\"");
        if (scene.Dialog && scene.Dialog.gameObject.activeSelf)
            output.WriteLine(DialogLine());
        if (FileBrowser.IsOpen)
            output.WriteLine(FileDialogLine());
    }

    void Describe(Component c)
    {
        // The arms are tried in order. Texts inside a Selectable or a Curve are skipped because
        // their owner line already shows them, and multi-line text is indented by four spaces.
        string line = c switch
        {
            Text t when t.text.Length != 0 && !t.GetComponentInParent<Selectable>() && !t.GetComponentInParent<Curve>() =>
                $"text {c.name}: \"{t.text.Replace("\n", "\n    ")}\"",
            InputField f => $"input {c.name} = \"{(c.name.Contains("assword") ? new string('*', f.text.Length) : f.text)}\"" +
                (EventSystem.current && EventSystem.current.currentSelectedGameObject == f.gameObject ? " (focused)" : string.Empty),
            Toggle t => $"toggle {c.name} = {(t.isOn ? "on" : "off")}",
            Dropdown d => $"dropdown {c.name} = {d.value} \"{(d.value < d.options.Count ? d.options[d.value].text : string.Empty)}\" of " +
                string.Join(", ", d.options.Take(40).Select((x, i) => $"{i} \"{x.text}\"")) + (d.options.Count > 40 ? $", ... ({d.options.Count} items)" : string.Empty),
            Slider s => $"slider {c.name} = {s.value.ToString(CultureInfo.InvariantCulture)} ({s.minValue.ToString(CultureInfo.InvariantCulture)}.." +
                $"{s.maxValue.ToString(CultureInfo.InvariantCulture)})",
            Button b => $"button {c.name}" + (b.GetComponentsInChildren<Text>().FirstOrDefault() is Text label ? $" \"{label.text}\"" : string.Empty) +
                (b.interactable ? string.Empty : " (disabled)"),
            VideoPlayer v => $"video {c.name}: {v.clip?.name} {(v.isPlaying ? "playing" : v.isPrepared ? "paused" : "stopped")} at {v.time:0.0} of {v.length:0} s",
            FilteringModeSelector m => $"mode {c.name} = {m.mode}",
            _ => null
        };
        if (line != null)
            output.WriteLine("  " + line);
    }
}

/// <summary>A command that can't run: printed as an error line.</summary>
public class CommandException : Exception
{
    public CommandException(string message) : base(message) { }
}
