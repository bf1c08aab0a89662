/*
 * Shows swipeable help pages. A single tracked finger drags the current page sideways. On release,
 * a drag longer than a fifth of the screen width moves to the neighbouring page. pageOffset then
 * shifts by one screen width, so the picture stays in place and eases back to zero. OnGUI draws
 * the page and its neighbours at pageOffset, a row of page dots, and a back button that returns to
 * music select through the Clear scene.
 */
using UnityEngine;

public class Help : BgBase {
    public Texture2D[] pages;
    public Texture2D[] pageIndis;
    public GUIStyle btnBack;

    private int page;
    private float pageOffset;
    private bool transition;

    private Vector2 touchPos;
    private int fingerId = -1;

    new void Start() {
        base.Start();

        Global.mMusicId = 0;
        Global.mLane = 1;
    }

    new void Update() {
        base.Update();

        Touch[] ts = Input.touches;
        foreach (Touch t in ts) {
            if (t.phase == TouchPhase.Began) {
                // Only the first finger down is followed; other fingers are ignored until it
                // lifts.
                if (fingerId < 0) {
                    fingerId = t.fingerId;
                    touchPos = t.position;
                }
            } else if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
                if (fingerId == t.fingerId) {
                    fingerId = -1;
                    if (Mathf.Abs(pageOffset) > scrWidth / 5) {
                        if (pageOffset < 0) {
                            if (page < pages.Length - 1) {
                                page++;
                                // Adding scrWidth keeps the new page where the drag left it. For
                                // example, a -300 drag on an 800-wide screen becomes +500, which
                                // then eases to 0.
                                pageOffset += scrWidth;
                            }
                        } else if (page > 0) {
                            page--;
                            pageOffset -= scrWidth;
                        }
                    }
                }
            } else if (fingerId == t.fingerId) {
                pageOffset = t.position.x - touchPos.x;
            }
        }

        float ratio = Time.deltaTime * 9;
        if (ratio > 1) {
            ratio = 1;
        }

        if (fingerId < 0) {
            // Exponential ease: while no finger is down, each frame removes the fraction ratio of
            // the remaining offset.
            pageOffset -= pageOffset * ratio;
        }
    }

    void OnGUI() {
        float startX = 0;
        float posX = 0;
        float posY = 0;
        Vector2 size;
        Rect rect;

        int i = page;
        size.x = scrWidth;
        size.y = scrHeight;
        rect = new Rect((scrWidth - size.x) / 2, (scrHeight - size.y) / 2, size.x, size.y);
        rect.x += pageOffset;
        GUI.DrawTexture(rect, pages[i], ScaleMode.ScaleAndCrop);

        // 왼쪽 화면
        if (page > 0) {
            float backX = rect.x;
            i = page - 1;
            rect.x -= scrWidth;
            GUI.DrawTexture(rect, pages[i], ScaleMode.ScaleAndCrop);
            rect.x = backX;
        }
        // 오른쪽 화면
        if (page < pages.Length - 1) {
            i = page + 1;
            rect.x += scrWidth;
            GUI.DrawTexture(rect, pages[i], ScaleMode.ScaleAndCrop);
        }

        size.x = pageIndis[0].width * scrRatio;
        size.y = pageIndis[0].height * scrRatio;
        // Dots are spaced one dot-width apart, so n pages span 2n-1 widths, and the row is centred
        // by subtracting that span.
        startX = (scrWidth - size.x * (pages.Length * 2 - 1)) / 2;
        posY = scrHeight / 9 * 8;
        for (int j=0; j<pages.Length; j++) {
            rect = new Rect(startX, posY, size.x, size.y);
            GUI.DrawTexture(rect, j == page ? pageIndis[1] : pageIndis[0]);
            startX += size.x * 2;
        }

        Texture2D tex = btnBack.normal.background;
        size.x = tex.width * scrRatio;
        size.y = tex.height * scrRatio;
        posY = 16;
        posX = 16;
        // Setting transition hides the button after the first press, so the scene load is
        // requested once; the loading animation then plays until the level changes.
        if (!transition && GUI.Button(new Rect(posX, posY, size.x, size.y), string.Empty, btnBack)) {
            PlayUiBack();
            transition = true;
            Clear.nextScene = "MusicSelect";
            Application.LoadLevel("Clear");
        }

        if (transition) {
            DisplayLoading();
        }
    }
}
