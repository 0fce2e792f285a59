/*
 * Builds a "HIGHLIGHTS" grid of captured shots onto the mission stats and mission rewards windows,
 * plus a hover zoom that saves a shot on click. Later waits, clears any earlier build, then runs a
 * callback such as AboveTheCards or InTheGap. These measure the free room on their panel in
 * panel-local units and hand it to Grid. Grid lays out the frames, tags and captions and registers
 * each one with a single Zoom component. Zoom polls the mouse every frame, shows the pointed shot
 * enlarged over the panel, and calls Reel.SaveOne on a click.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace HighlightReel
{
    internal static class Strip
    {
        /// <summary>
        /// Remove looks for this name and Zoom.Name to find what an earlier build left behind.
        /// </summary>
        private const string Name = "HighlightReelStrip";

        /// <summary>
        /// Searches inactive children too, so a hidden zoom view is also found. Unity's Destroy
        /// takes effect at the end of the frame, so the objects are still present until then.
        /// </summary>
        public static void Remove(Transform window)
        {
            foreach (Transform t in window.GetComponentsInChildren<Transform>(true))
            {
                if (t != null && (t.name == Name || t.name == Zoom.Name)) UnityEngine.Object.Destroy(t.gameObject);
            }
        }

        // The window takes a moment to draw in, so the strip waits and then
        // joins it. If the window is gone by then, or there are no shots, don't.
        public static IEnumerator Later(MonoBehaviour window, Action build)
        {
            // Realtime, so the wait still ends when the game's time scale is zero.
            yield return new WaitForSecondsRealtime(1.2f);
            // Unity's overloaded == also makes a destroyed window compare equal to null here.
            if (window == null || !window.isActiveAndEnabled || Reel.Shots.Count == 0) yield break;
            // A strip that an earlier opening's wait put in comes off first, so two quick openings leave one.
            try { Remove(window.transform); build(); }
            catch (Exception e) { Plugin.Log.LogWarning("Highlight Reel: the reel didn't build: " + e); }
        }

        /// <summary>
        /// Puts the grid 5% below the panel's top and limits its bottom to 40 units above the
        /// highest top edge of any active stat part or event text, and never lower than the panel's
        /// centre line.
        /// </summary>
        public static void AboveTheCards(MissionStatsWindow window)
        {
            //Put the reel above everything the game laid out on the panel;
            //whatever is switched off is left out.
            RectTransform panel = (RectTransform)window.transform;
            // GetWorldCorners fills this array as bottom-left, top-left, top-right, bottom-right;
            // the same array is reused for every part.
            Vector3[] corners = new Vector3[4];
            // Starting at the centre keeps the floor at the middle or higher, even when nothing is
            // laid out.
            float floor = panel.rect.center.y;
            // The stats' children too, since their contents can run past
            // their frame.
            List<RectTransform> laid = new List<RectTransform>();
            foreach (MissionStat stat in window.statDisplays)
                if (stat != null && stat.gameObject.activeInHierarchy)
                    laid.AddRange(stat.GetComponentsInChildren<RectTransform>(false));
            foreach (TMP_Text text in new TMP_Text[] { window.eventText1, window.eventText2, window.eventPointsText })
                if (text != null && text.gameObject.activeInHierarchy) laid.Add(text.rectTransform);
            foreach (RectTransform part in laid)
            {
                part.GetWorldCorners(corners);
                // World corners are converted into panel-local units, the same space as panel.rect
                // and the position Grid is given. For example, a stat whose top is at local y 120
                // gives a floor of 120 and a bottomLimit of 160.
                floor = Mathf.Max(floor, panel.InverseTransformPoint(corners[1]).y); //1 is top left
            }

            // Font and material are taken from the text reading DEADLIEST, ignoring case and
            // surrounding spaces. Failing that, the first text is used, and First throws if the
            // panel has no text at all.
            TMP_Text style = window.GetComponentsInChildren<TMP_Text>(true)
                .FirstOrDefault(t => t.text.Trim().ToUpperInvariant() == "DEADLIEST")
                ?? window.GetComponentsInChildren<TMP_Text>(true).First();
            // For example, a 1920-wide panel gives a width of 1728; (1728+16)/156 allows 11
            // columns, but perRow caps them at 6.
            Grid(panel, style, style.fontSize * 1.6f,
                x: panel.rect.center.x, top: panel.rect.yMax - panel.rect.height * 0.05f,
                width: panel.rect.width * 0.9f, perRow: 6, maxPicture: 360f,
                bottomLimit: floor + 40f);
        }

        /// <summary>
        /// Puts a grid of up to two columns in the gap between the XP panel and whichever of the
        /// upgrade or resource panels starts further left. The grid is top-aligned with the XP
        /// panel and stays above the bottom 17% of the panel.
        /// </summary>
        public static void InTheGap(MissionRewardsWindow window)
        {
            //The gap between the XP panel on the left and the upgrade and
            //resource panels on the right.
            RectTransform panel = (RectTransform)window.transform;
            Vector3[] corners = new Vector3[4];

            window.xpParent.GetWorldCorners(corners);
            float rightOfXp = panel.InverseTransformPoint(corners[3]).x; //3 is bottom right
            float topOfXp = panel.InverseTransformPoint(corners[1]).y; //1 is top left
            window.upgradeParent.GetWorldCorners(corners);
            float leftOfUpgrades = panel.InverseTransformPoint(corners[0]).x;
            window.resourceParent.GetWorldCorners(corners);
            // Min takes the leftmost of the two right-hand panels, so the grid stays clear of
            // both.
            leftOfUpgrades = Mathf.Min(leftOfUpgrades, panel.InverseTransformPoint(corners[0]).x);
            //Too narrow a gap: fall back to the middle.
            if (leftOfUpgrades - rightOfXp < 200f)
            {
                // This gives a fixed band centred on the panel's origin, so Grid gets x 0 and a
                // width of 300-20 = 280; the top still follows the XP panel.
                rightOfXp = -150f;
                leftOfUpgrades = 150f;
            }

            TMP_Text style = window.GetComponentsInChildren<TMP_Text>(true)
                .FirstOrDefault(t => t.text.Trim().ToUpperInvariant() == "XP")
                ?? window.missionText;

            Grid(panel, style, style.fontSize,
                x: (rightOfXp + leftOfUpgrades) * 0.5f, top: topOfXp,
                width: leftOfUpgrades - rightOfXp - 20f, perRow: 2, maxPicture: 240f,
                bottomLimit: panel.rect.yMin + panel.rect.height * 0.17f);
        }

        /// <summary>
        /// Builds the strip under screen: a header, then the shots that have a picture, in Order,
        /// laid out in centred rows. Each shot gets a coloured frame, a SAVED tag, its picture and
        /// a caption. y counts down from 0 at the strip's top.
        /// </summary>
        private static void Grid(RectTransform screen, TMP_Text style, float headerSize,
            float x, float top, float width, int perRow, float maxPicture, float bottomLimit)
        {
            RectTransform strip = new GameObject(Name, typeof(RectTransform)).GetComponent<RectTransform>();
            strip.SetParent(screen, false);
            strip.localRotation = Quaternion.identity;
            strip.localScale = Vector3.one;
            strip.anchorMin = strip.anchorMax = new Vector2(0.5f, 0.5f);
            // localPosition is measured from the panel's pivot, the same frame as panel.rect and
            // InverseTransformPoint, so x and top can be used as measured.
            strip.localPosition = new Vector3(x, top, 0f);

            float y = 0f;
            Text(strip, style, "HIGHLIGHTS", headerSize, Color.white, 0f, ref y);
            y -= 8f;

            // When no shot has a picture, columns comes out as 1 and rows as 0, so only the header
            // and the zoom are built.
            List<Highlight> shots = Reel.Shots.Where(s => s.Picture != null).OrderBy(s => s.Order).ToList();
            float gap = 16f;
            float caption = Mathf.Max(style.fontSize * 0.5f, 14f);
            // Columns are as many 140-wide pictures with 16-unit gaps as fit, capped by perRow and
            // the shot count, and at least 1. For example, a width of 280 gives 296/156 = 1.89,
            // which floors to 1 column.
            int columns = Mathf.Max(1, Mathf.Min(shots.Count, Mathf.Min(perRow, Mathf.FloorToInt((width + gap) / (140f + gap)))));
            int rows = Mathf.CeilToInt(shots.Count / (float)columns);
            // With one column and a width of 280 this gives 280, which maxPicture then caps at
            // 240.
            float picture = Mathf.Min(maxPicture, (width - gap * (columns - 1)) / columns);
            float cell = caption * 1.6f + 10f;
            // top + y is the header's bottom in panel units, since y is negative by now.
            float available = top + y - bottomLimit;
            // Each row needs the picture's height plus the caption cell. When shrinking, the
            // 80-unit minimum width takes precedence over bottomLimit.
            if (rows * (picture * Reel.Height / Reel.Width + cell) > available)
                picture = Mathf.Max(80f, (available / rows - cell) * Reel.Width / Reel.Height); //a long run: don't run off the panel

            float pictureHeight = picture * Reel.Height / Reel.Width;

            // Pointing at a shot shows it big in the middle of the panel. The
            // zoom is built on the panel itself so it draws over the strip.
            Zoom zoom = strip.gameObject.AddComponent<Zoom>();
            // Build reads screen and style when a shot is first pointed at, so Setup has to run
            // before the first Update.
            zoom.Setup(screen, style);

            for (int n = 0; n < shots.Count; n++)
            {
                int column = n % columns, row = n / columns;
                // The last row may be short, and centring uses its own count. For example, 5 shots
                // in 2 columns leave 1 on the last row, at cx 0.
                int rowColumns = Mathf.Min(columns, shots.Count - row * columns);
                // For example, with 3 columns and column 0, cx is -(picture+gap), one step left of
                // the centre.
                float cx = (column - (rowColumns - 1) * 0.5f) * (picture + gap);
                float rowTop = y - row * (pictureHeight + cell);

                // A border peeping out around the picture says which kind of
                // moment it is: gold a boss, orange a melee kill, grey a revive,
                // blue everything else. The caption under it says it as words.
                RectTransform frame = new GameObject("Shot", typeof(RectTransform)).GetComponent<RectTransform>();
                frame.SetParent(strip, false);
                frame.anchorMin = frame.anchorMax = new Vector2(0.5f, 1f);
                frame.sizeDelta = new Vector2(picture + 6f, pictureHeight + 6f);
                // The centre sits half the frame height below rowTop, so the frame's top is
                // exactly at rowTop, with a 3-unit border on each side.
                frame.localPosition = new Vector3(cx, rowTop - pictureHeight * 0.5f - 3f, 0f);
                Image border = frame.gameObject.AddComponent<Image>();
                border.color = CaptionColor(shots[n]);
                // Zoom finds the pointed frame with a rectangle test rather than a UI raycast, so
                // the strip's graphics do not block raycasts.
                border.raycastTarget = false;

                // A "SAVED" tag in the top-right corner, shown once the shot
                // is saved.
                float tagSize = Mathf.Max(style.fontSize * 0.4f, 12f);
                RectTransform corner = new GameObject("SavedTag", typeof(RectTransform)).GetComponent<RectTransform>();
                corner.SetParent(frame, false);
                corner.anchorMin = corner.anchorMax = corner.pivot = new Vector2(1f, 1f);
                corner.sizeDelta = new Vector2(tagSize * 5.6f, tagSize * 1.6f);
                // The top-right pivot and anchor let (-6,-6) inset the tag past the 3-unit border
                // into the picture.
                corner.anchoredPosition = new Vector2(-6f, -6f);
                Image plate = corner.gameObject.AddComponent<Image>();
                plate.color = new Color(0f, 0f, 0f, 0.75f);
                plate.raycastTarget = false;
                float tagOffset = 0f;
                // Text places the tag as a top-hung line; the lines that follow re-centre it in
                // the plate, and tagOffset is not used again.
                TMP_Text tag = Text(corner, style, "✓ SAVED", tagSize, new Color(0.45f, 1f, 0.55f), 0f, ref tagOffset);
                tag.rectTransform.anchorMin = tag.rectTransform.anchorMax = tag.rectTransform.pivot = new Vector2(0.5f, 0.5f);
                tag.rectTransform.sizeDelta = corner.sizeDelta;
                tag.rectTransform.anchoredPosition = Vector2.zero;
                tag.alignment = TextAlignmentOptions.Center;
                tag.fontStyle = FontStyles.Bold;

                RectTransform pictureRect = new GameObject("Picture", typeof(RectTransform)).GetComponent<RectTransform>();
                pictureRect.SetParent(frame, false);
                // The default centred anchors put the picture in the middle of the frame, leaving
                // the border showing around it.
                pictureRect.sizeDelta = new Vector2(picture, pictureHeight);
                RawImage image = pictureRect.gameObject.AddComponent<RawImage>();
                image.texture = shots[n].Picture;
                image.raycastTarget = false;
                // This must come after the picture exists: Add calls Tag, which moves the corner
                // to last so it draws over the picture, and shows it only for shots already saved.
                zoom.Add(frame, shots[n], tag);

                float lineOffset = rowTop - pictureHeight - 10f;
                TMP_Text line = Text(strip, style, shots[n].Caption, caption, CaptionColor(shots[n]), cx, ref lineOffset);
                // The width is picture plus gap so neighbouring captions don't overlap; with no
                // wrapping and overflow on, a longer caption runs past the box.
                line.rectTransform.sizeDelta = new Vector2(picture + gap, line.rectTransform.sizeDelta.y);
            }

        }

        /// <summary>
        /// MultiKill and CloseCall both take the blue.
        /// </summary>
        internal static Color CaptionColor(Highlight h)
        {
            return h.Kind == Kind.Boss ? new Color(1f, 0.82f, 0.25f)
                : h.Kind == Kind.Melee ? new Color(1f, 0.55f, 0.2f)
                : h.Kind == Kind.Revive ? new Color(0.85f, 0.85f, 0.85f)
                : new Color(0.35f, 0.95f, 1f);
        }

        /// <summary>
        /// Adds an unwrapped single line hung from its top centre at (x, y) under parent, in
        /// style's font and material, then moves y down by 1.5 times size so calls stack. For
        /// example, size 20 at y 0 gives a 28-high box and leaves y at -30.
        /// </summary>
        internal static TMP_Text Text(RectTransform parent, TMP_Text style, string text, float size,
            Color color, float x, ref float y)
        {
            GameObject go = new GameObject("Line", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            TextMeshProUGUI t = go.AddComponent<TextMeshProUGUI>();
            t.font = style.font;                          //the game's own text
            t.fontSharedMaterial = style.fontSharedMaterial;
            t.fontSize = size;
            t.color = color;
            t.alignment = TextAlignmentOptions.Top;
            t.textWrappingMode = TextWrappingModes.NoWrap;
            t.overflowMode = TextOverflowModes.Overflow;
            t.raycastTarget = false;
            t.SetText(text);
            RectTransform rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.sizeDelta = new Vector2(1000f, size * 1.4f);
            rt.localPosition = new Vector3(x, y, 0f);
            y -= size * 1.5f;
            return t;
        }
    }

    // Pointing at a shot shows it big in the middle of the panel, bordered
    // in its kind's colour with its caption under it. A click saves the
    // pointed shot and stamps it "SAVED".
    internal sealed class Zoom : MonoBehaviour
    {
        /// <summary>
        /// The big view hangs from the panel rather than from the strip, so Remove also searches
        /// for this name.
        /// </summary>
        public const string Name = "HighlightReelZoom";

        private RectTransform screen;
        private TMP_Text style;
        /// <summary>
        /// Entries keep the strip's shot order; pointed and showing are indexes into this list.
        /// </summary>
        private readonly List<(RectTransform frame, Highlight shot, TMP_Text tag)> frames
            = new List<(RectTransform, Highlight, TMP_Text)>();
        private RectTransform big;
        private RawImage bigPicture;
        private Image bigBorder;
        private TMP_Text bigCaption;
        private TMP_Text bigHint;
        /// <summary>
        /// -1 means nothing is shown; Show runs only when this changes.
        /// </summary>
        private int showing = -1;

        /// <summary>
        /// Static, so it is shared by every Zoom; whichever one updates first reads it and clears
        /// it.
        /// </summary>
        public static bool ForceClick;
        public static int ForceIndex = -1; //test hook: show that picture

        public void Setup(RectTransform screen, TMP_Text style)
        {
            this.screen = screen;
            this.style = style;
        }

        public void Add(RectTransform frame, Highlight shot, TMP_Text tag)
        {
            frames.Add((frame, shot, tag));
            Tag(frames.Count - 1);
        }

        private void Update()
        {
            // An out-of-range ForceIndex is ignored, and the mouse decides instead.
            int pointed = ForceIndex >= 0 && ForceIndex < frames.Count ? ForceIndex : Pointed();
            if (pointed != showing)
            {
                showing = pointed;
                // big is still null if no shot has ever been pointed at.
                if (pointed < 0) { if (big != null) big.gameObject.SetActive(false); }
                else Show(frames[pointed].shot);
            }
            bool clicked = ForceClick || (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame);
            ForceClick = false;
            // Clicks on saved shots do nothing. After SaveOne, Show and Tag read Saved again,
            // which refreshes the hint and the corner tag.
            if (clicked && pointed >= 0 && !frames[pointed].shot.Saved)
            {
                Reel.SaveOne(frames[pointed].shot);
                Show(frames[pointed].shot);
                Tag(pointed);
            }
        }

        private int Pointed()
        {
            if (Mouse.current == null || frames.Count == 0) return -1;
            Vector2 at = Mouse.current.position.ReadValue();
            Canvas canvas = GetComponentInParent<Canvas>();
            // An overlay canvas needs no camera; otherwise use the root
            // canvas's one.
            Camera camera = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay
                ? (canvas.rootCanvas.worldCamera ?? Camera.main) : null;
            // The first frame containing the point wins; destroyed frames compare equal to null
            // and are skipped.
            for (int n = 0; n < frames.Count; n++)
                if (frames[n].frame != null && RectTransformUtility.RectangleContainsScreenPoint(frames[n].frame, at, camera))
                    return n;
            return -1;
        }

        private void Tag(int i)
        {
            TMP_Text tag = frames[i].tag;
            if (tag == null) return;
            Transform corner = tag.transform.parent;
            // Moved last so it is drawn after the frame's picture.
            corner.SetAsLastSibling(); //on top of the picture
            // The tag is visible only once the shot is saved.
            corner.gameObject.SetActive(frames[i].shot.Saved);
        }

        /// <summary>
        /// One big view is reused for every shot; only its texture, colours and texts change.
        /// </summary>
        private void Show(Highlight shot)
        {
            if (big == null) Build();
            big.gameObject.SetActive(true);
            // Moving it last among the panel's children draws it over the strip, which was added
            // before it.
            big.SetAsLastSibling(); //drawn over the whole panel
            bigPicture.texture = shot.Picture;
            bigBorder.color = Strip.CaptionColor(shot);
            bigCaption.color = Strip.CaptionColor(shot);
            bigCaption.SetText(shot.Caption);
            bigHint.SetText(shot.Saved ? "✓ SAVED" : "CLICK TO SAVE");
            bigHint.color = shot.Saved ? new Color(0.45f, 1f, 0.55f) : new Color(1f, 1f, 1f, 0.8f);
        }

        private void Build()
        {
            Rect panel = screen.rect;
            // For example, a 1920-wide panel gives 1190.4, and the height follows the Reel aspect
            // ratio.
            float width = Mathf.Min(panel.width * 0.62f, 1400f);
            float height = width * Reel.Height / Reel.Width;

            big = new GameObject(Name, typeof(RectTransform)).GetComponent<RectTransform>();
            big.SetParent(screen, false);
            big.localRotation = Quaternion.identity;
            big.localScale = Vector3.one;
            big.anchorMin = big.anchorMax = new Vector2(0.5f, 0.5f);
            big.sizeDelta = new Vector2(width + 10f, height + 10f);
            // Centred on the panel and lowered by 6% of the picture's height.
            big.localPosition = new Vector3(panel.center.x, panel.center.y - height * 0.06f, 0f);
            bigBorder = big.gameObject.AddComponent<Image>();
            bigBorder.raycastTarget = false;

            RectTransform picture = new GameObject("Picture", typeof(RectTransform)).GetComponent<RectTransform>();
            picture.SetParent(big, false);
            picture.sizeDelta = new Vector2(width, height);
            bigPicture = picture.gameObject.AddComponent<RawImage>();
            bigPicture.raycastTarget = false;

            RectTransform band = new GameObject("Band", typeof(RectTransform)).GetComponent<RectTransform>();
            band.SetParent(picture, false);
            band.anchorMin = new Vector2(0f, 0f);
            band.anchorMax = new Vector2(1f, 0f);
            band.pivot = new Vector2(0.5f, 0f);
            // The x anchors at 0 and 1 with a zero width stretch the band across the picture's
            // bottom edge.
            band.sizeDelta = new Vector2(0f, style.fontSize * 1.6f);
            band.anchoredPosition = Vector2.zero;
            Image bandFill = band.gameObject.AddComponent<Image>();
            bandFill.color = new Color(0f, 0f, 0f, 0.65f);
            bandFill.raycastTarget = false;

            float offset = 0f;
            // Text's stacking offset is not used here; the caption is re-centred in the band.
            bigCaption = Strip.Text(band, style, "", style.fontSize, Color.white, 0f, ref offset);
            bigCaption.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            bigCaption.rectTransform.anchorMin = bigCaption.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            bigCaption.rectTransform.anchoredPosition = Vector2.zero;
            bigCaption.alignment = TextAlignmentOptions.Center; //Line's own is top

            offset = 0f;
            bigHint = Strip.Text(band, style, "", style.fontSize * 0.7f, Color.white, 0f, ref offset);
            RectTransform hint = bigHint.rectTransform;
            hint.pivot = new Vector2(1f, 0.5f);
            hint.anchorMin = hint.anchorMax = new Vector2(1f, 0.5f);
            hint.sizeDelta = new Vector2(width * 0.4f, hint.sizeDelta.y);
            // The hint is pinned to the band's right edge, inset by 0.8 of the font size.
            hint.anchoredPosition = new Vector2(-style.fontSize * 0.8f, 0f);
            bigHint.alignment = TextAlignmentOptions.Right;
        }

        private void OnDestroy()
        {
            // big hangs from the panel, so destroying the strip does not take it away; this does.
            if (big != null) UnityEngine.Object.Destroy(big.gameObject);
        }
    }
}
