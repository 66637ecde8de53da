/*
 * Stand-in for the game's immediate-mode GUI (RimWorld's Verse UI on Unity's IMGUI), written for
 * ColonistEvolution as text: drawing a window once is one frame, in which every widget call becomes
 * one line (kind, text or texture, rect in window coordinates, GUI colour when not white, and
 * "inactive"). A click or scroll queued at a point is delivered in the next frame to the widget
 * under it; scroll views offset and clip what they hold.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Verse
{
    public enum GameFont { Tiny, Small, Medium }

    public static class Text
    {
        public static GameFont Font { get; set; } = GameFont.Small;
        public static float LineHeight => Font == GameFont.Tiny ? 18f : Font == GameFont.Small ? 22f : 32f;
    }

    internal static class Frame
    {
        internal static readonly List<string> lines = new List<string>();
        internal static Vector2? mouse;
        internal static Vector2? click;
        internal static float scrollDelta;
        internal static Vector2 clickedAt;
        private static Vector2 offset;
        private static Rect clip;
        private static readonly Stack<(Vector2 offset, Rect clip)> groups = new Stack<(Vector2, Rect)>();

        internal static void Begin(Rect inRect)
        {
            lines.Clear();
            groups.Clear();
            offset = default;
            clip = inRect;
        }

        /// <summary>The rect in window coordinates, or null where the current clip hides all of it.</summary>
        internal static Rect? Place(Rect r)
        {
            var w = new Rect(r.x + offset.x, r.y + offset.y, r.width, r.height);
            return w.Overlaps(clip) ? w : (Rect?)null;
        }

        internal static Rect? Draw(string kind, string text, Rect r, bool active = true)
        {
            Rect? w = Place(r);
            if (w != null)
                lines.Add($"{kind} \"{text?.Replace("\n", "\\n")}\" {w}"
                    + (GUI.color.Equals(Color.white) ? "" : " color" + GUI.color) + (active ? "" : " inactive"));
            return w;
        }

        internal static bool IsOver(Rect? w) => w != null && mouse != null && w.Value.Contains(mouse.Value) && clip.Contains(mouse.Value);

        /// <summary>Takes the queued click when it lies on the visible part of the rect.</summary>
        internal static bool Click(Rect? w)
        {
            if (click == null || !IsOver(w)) return false;
            clickedAt = click.Value;
            click = null;
            return true;
        }

        internal static void BeginScroll(Rect outRect, ref Vector2 scrollPosition, Rect viewRect)
        {
            var w = new Rect(outRect.x + offset.x, outRect.y + offset.y, outRect.width, outRect.height);
            if (scrollDelta != 0f && IsOver(w))
            {
                scrollPosition.y = Mathf.Clamp(scrollPosition.y + scrollDelta, 0f, Math.Max(0f, viewRect.height - outRect.height));
                scrollDelta = 0f;
            }
            lines.Add(FormattableString.Invariant($"ScrollView {w} view {viewRect.width}x{viewRect.height} scrolled {scrollPosition.y}"));
            groups.Push((offset, clip));
            offset = new Vector2(w.x - scrollPosition.x, w.y - scrollPosition.y);
            clip = w;
        }

        internal static void EndScroll() => (offset, clip) = groups.Pop();
    }

    public static class Widgets
    {
        public static void Label(Rect rect, string label) => Frame.Draw("Label", label, rect);

        public static bool ButtonText(Rect rect, string label, bool drawBackground = true, bool doMouseoverSound = true, bool active = true)
        {
            Rect? w = Frame.Draw("Button", label, rect, active);
            return active && Frame.Click(w);
        }

        public static bool ButtonInvisible(Rect butRect, bool doMouseoverSound = true) => Frame.Click(Frame.Place(butRect));

        public static void DrawBox(Rect rect, int thickness = 1) => Frame.Draw("Box", thickness.ToString(), rect);

        public static void DrawLightHighlight(Rect rect) => Frame.Draw("Highlight", "", rect);

        public static void DrawRectFast(Rect position, Color color) => Frame.Draw("Fill", color.ToString(), position);

        public static void DrawTextureFitted(Rect outerRect, Texture tex, float scale) => Frame.Draw("Texture", tex.name, outerRect);

        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect, bool showScrollbars = true) =>
            Frame.BeginScroll(outRect, ref scrollPosition, viewRect);

        public static void EndScrollView() => Frame.EndScroll();
    }

    public static class Mouse
    {
        public static bool IsOver(Rect rect) => Frame.IsOver(Frame.Place(rect));
    }

    public static class TooltipHandler
    {
        public static void TipRegion(Rect rect, string tip) => Frame.Draw("Tooltip", tip, rect);
    }

    /// <summary>Lays widgets out top to bottom across the rect given to Begin.</summary>
    public class Listing_Standard
    {
        private Rect listingRect;
        private float curY;

        public void Begin(Rect rect)
        {
            listingRect = rect;
            curY = 0f;
        }

        public void End() { }

        private Rect NextRect(float height)
        {
            var rect = new Rect(listingRect.x, listingRect.y + curY, listingRect.width, height);
            curY += height + 2f;
            return rect;
        }

        public Rect Label(string label)
        {
            Rect rect = NextRect(Text.LineHeight);
            Widgets.Label(rect, label);
            return rect;
        }

        public void Gap(float gapHeight = 12f) => curY += gapHeight;

        public bool RadioButton(string label, bool active) =>
            Frame.Click(Frame.Draw(active ? "Radio(on)" : "Radio(off)", label, NextRect(22f)));

        /// <summary>A click sets the value by where it falls across the slider's width.</summary>
        public float Slider(float val, float min, float max)
        {
            Rect? w = Frame.Draw("Slider", val.ToString(CultureInfo.InvariantCulture), NextRect(22f));
            if (Frame.Click(w))
                val = min + (max - min) * (Frame.clickedAt.x - w.Value.x) / w.Value.width;
            return val;
        }
    }

    public abstract class Window
    {
        public const float Margin = 18f;
        public bool forcePause;
        public bool doCloseX;

        public virtual Vector2 InitialSize => new Vector2(500f, 500f);

        public abstract void DoWindowContents(Rect inRect);

        public virtual void PreClose() { }

        public virtual void Close(bool doCloseSound = true) => Find.WindowStack.TryRemove(this, doCloseSound);
    }

    public class WindowStack
    {
        public readonly List<Window> Windows = new List<Window>();

        public Window Top => Windows.LastOrDefault();

        public void Add(Window window) => Windows.Add(window);

        public bool TryRemove(Window window, bool doCloseSound = true)
        {
            if (!Windows.Contains(window)) return false;
            window.PreClose();
            Windows.Remove(window);
            return true;
        }

        /// <summary>Draws the top window for one frame, delivering any queued click or scroll, and returns
        /// the frame's lines; a click that met no widget is dropped.</summary>
        public List<string> DrawTop()
        {
            Window top = Top;
            if (top == null) return new List<string>();
            var inRect = new Rect(0f, 0f, top.InitialSize.x - 2 * Window.Margin, top.InitialSize.y - 2 * Window.Margin);
            Frame.Begin(inRect);
            top.DoWindowContents(inRect);
            Frame.click = null;
            Frame.scrollDelta = 0f;
            GUI.color = Color.white;
            return Frame.lines.ToList();
        }

        /// <summary>Moves the mouse there; the next frame delivers the click.</summary>
        public void QueueClick(float x, float y)
        {
            Frame.mouse = Frame.click = new Vector2(x, y);
        }

        public void QueueScroll(float x, float y, float dy)
        {
            Frame.mouse = new Vector2(x, y);
            Frame.scrollDelta = dy;
        }
    }

    public class FloatMenuOption
    {
        public string Label;
        public Action action;

        public FloatMenuOption(string label, Action action)
        {
            Label = label;
            this.action = action;
        }
    }

    /// <summary>Options one under another; choosing one closes the menu and runs it.</summary>
    public class FloatMenu : Window
    {
        private const float OptionHeight = 30f;
        public readonly List<FloatMenuOption> options;

        public FloatMenu(List<FloatMenuOption> options) { this.options = options; }

        public override Vector2 InitialSize => new Vector2(300f, options.Count * OptionHeight + 2 * Margin);

        public override void DoWindowContents(Rect inRect)
        {
            for (int i = 0; i < options.Count; i++)
            {
                if (Frame.Click(Frame.Draw("Option", options[i].Label, new Rect(0f, i * OptionHeight, inRect.width, OptionHeight))))
                {
                    Close();
                    options[i].action();
                    return;
                }
            }
        }
    }

    /// <summary>The options screen's page for one mod: draws the mod's settings and writes them when
    /// closed.</summary>
    public class Dialog_ModSettings : Window
    {
        private readonly Mod mod;

        public Dialog_ModSettings(Mod mod) { this.mod = mod; }

        public override Vector2 InitialSize => new Vector2(900f, 700f);

        public override void DoWindowContents(Rect inRect)
        {
            Widgets.Label(new Rect(0f, 0f, inRect.width, 35f), mod.SettingsCategory());
            mod.DoSettingsWindowContents(new Rect(0f, 40f, inRect.width, inRect.height - 40f));
        }

        public override void PreClose() => mod.WriteSettings();
    }
}
