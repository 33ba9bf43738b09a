// The engine's part for one or more players: a world each, run frame by frame in turns, and the
// console's lines that a player's fingers and eyes would be.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Session
{
    public readonly List<World> Worlds = new List<World>();
    readonly TextWriter output;

    public Session(IEnumerable<string> names, TextWriter output)
    {
        this.output = output;
        PhotonCloud.Reset();
        Resources.Prefabs.Clear();
        MenuScene.BuildPrefabs();
        GameScene.BuildPrefabs();
        SceneManager.sceneBuilders.Clear();
        SceneManager.sceneBuilders.Add(MenuScene.Load);
        SceneManager.sceneBuilders.Add(GameScene.Load);
        foreach (var name in names)
        {
            var world = new World(name) { Out = output };
            world.LoadScene(0);
            world.Step();
            Worlds.Add(world);
        }
    }

    public World this[string name] { get { return Worlds.First(w => w.Name == name); } }

    public void Wait(float seconds)
    {
        int frames = Mathf.RoundToInt(seconds / Time.deltaTime);
        for (int i = 0; i < frames; i++)
        {
            foreach (var world in Worlds) world.Step();
        }
    }

    /// <summary>Runs one console line; a wrong line is answered and the run goes on.</summary>
    public void Run(string line)
    {
        var words = line.Split('#')[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        if (words.Count == 0) return;
        if (words[0] == "wait" && words.Count == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
        {
            Wait(seconds);
            return;
        }
        var world = Worlds.FirstOrDefault(w => w.Name == words[0]);
        if (world != null) words.RemoveAt(0);
        else if (Worlds.Count == 1) world = Worlds[0];
        if (world == null || words.Count == 0)
        {
            output.WriteLine("? start with wait, or with a player's name: " + string.Join(", ", Worlds.Select(w => w.Name)));
            return;
        }
        string answer = null;
        world.Run(() => answer = Command(world, words));
        if (answer != null) output.WriteLine("? " + answer);
    }

    string Command(World world, List<string> words)
    {
        string verb = words[0], target = words.Count > 1 ? words[1] : null;
        switch (verb)
        {
            case "click" when target != null:
                var button = Visible(world, target)?.GetComponent<Button>();
                if (button == null) return "no button " + target + " on " + world.Name + "'s screen";
                world.Call(button.onClick.Invoke);
                return null;
            case "type" when words.Count > 2:
                var field = Visible(world, target)?.GetComponent<InputField>();
                if (field == null) return "no input field " + target + " on " + world.Name + "'s screen";
                field.text = string.Join(" ", words.Skip(2));
                world.Call(() => field.onEndEdit.Invoke(field.text));
                return null;
            case "toggle" when words.Count == 3 && (words[2] == "on" || words[2] == "off"):
                var toggle = Visible(world, target)?.GetComponent<Toggle>();
                if (toggle == null) return "no toggle " + target + " on " + world.Name + "'s screen";
                world.Call(() => toggle.isOn = words[2] == "on");
                return null;
            case "touch":
            case "drag":
            case "release":
                return Finger(world, verb, words);
            case "show":
                if (target != null && Visible(world, target) == null) return "nothing named " + target + " on " + world.Name + "'s screen";
                output.WriteLine("[" + world.Name + "] screen:");
                foreach (var root in target != null ? new[] { Visible(world, target) } : world.Roots().Where(Shown))
                {
                    Show(root, 0);
                }
                return null;
        }
        return "unknown line; try click, type, toggle, touch, drag, release or show";
    }

    string Finger(World world, string verb, List<string> words)
    {
        var player = GameObject.FindGameObjectsWithTag("Player").FirstOrDefault(p => p.GetComponent<PhotonView>().IsMine);
        var joystick = player?.GetComponentInChildren<FloatingJoystick>();
        if (joystick == null || !joystick.isActiveAndEnabled) return "no joystick on " + world.Name + "'s screen";
        var at = new PointerEventData();
        if (verb != "release")
        {
            if (words.Count != 3 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out at.position.x)
                || !float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out at.position.y))
            {
                return verb + " takes X Y in screen pixels";
            }
        }
        world.Call(() =>
        {
            if (verb == "touch") joystick.OnPointerDown(at);
            else if (verb == "drag") joystick.OnDrag(at);
            else joystick.OnPointerUp(at);
        });
        return null;
    }

    /// <summary>Active, and under no disabled Canvas.</summary>
    static bool Shown(GameObject go)
    {
        for (var t = go.transform; t != null; t = t.parent)
        {
            var canvas = t.GetComponent<Canvas>();
            if (!t.gameObject.activeSelf || (canvas != null && !canvas.enabled)) return false;
        }
        return true;
    }

    static GameObject Visible(World world, string name) { return world.ActiveObjects().FirstOrDefault(g => g.name == name && Shown(g)); }

    void Show(GameObject go, int depth)
    {
        var parts = new List<string> { new string(' ', depth * 2) + go.name };
        if (depth == 0) parts.Add(go.transform.position.ToString());
        foreach (var c in go.GetComponents<Component>())
        {
            switch (c)
            {
                case Text text: parts.Add(Quote(text.text) + Tint(text.color)); break;
                case TMPro.TextMeshPro tmp: parts.Add(Quote(tmp.text)); break;
                case InputField input: parts.Add("[" + input.text + "]"); break;
                case Slider slider: parts.Add(slider.value.ToString("0.##", CultureInfo.InvariantCulture) + "/" + slider.maxValue.ToString("0.##", CultureInfo.InvariantCulture)); break;
                case RectTransform rect: parts.Add("at " + rect.anchoredPosition); break;
                case ParticleSystem particles when particles.isPlaying: parts.Add("(playing)"); break;
                case Toggle toggle: parts.Add(toggle.isOn ? "(on)" : "(off)"); break;
                case Image image when image.color != Color.white: parts.Add(Tint(image.color).Trim()); break;
            }
        }
        output.WriteLine(string.Join(" ", parts));
        foreach (Transform child in go.transform)
        {
            if (Shown(child.gameObject)) Show(child.gameObject, depth + 1);
        }
    }

    static string Quote(string s) { return "\"" + s + "\""; }

    static readonly Dictionary<string, Color> ColorNames = new Dictionary<string, Color>
    {
        { "red", Color.red }, { "green", Color.green }, { "blue", Color.blue }, { "yellow", Color.yellow }, { "gray", Color.gray }, { "black", Color.black }
    };

    static string Tint(Color c)
    {
        if (c == Color.white) return "";
        var named = ColorNames.FirstOrDefault(n => n.Value == c).Key;
        return " (" + (named ?? c.ToString()) + ")";
    }
}
