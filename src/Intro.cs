/*
 * Draws a title screen with two buttons, one loading the MusicSelect scene and one opening a
 * swipeable tutorial pager. In tutorial mode Update follows one finger's horizontal drag into
 * pageOffset, and OnGUI draws the current page shifted by that offset, its neighbours one screen
 * width to either side, and a row of page dots. Sizes scale by screen width over 800.
 */
using UnityEngine;

public class Intro : MonoBehaviour {
	public GUIStyle[] btns;
	public Texture2D[] pages;
	public Texture2D[] pageIndis;
	private float scrWidth;
	private float scrHeight;
	private float scrRatio;

	bool tutorialMode;
	float pageOffset;
	int page;
	private Vector2 touchPos;
	private int fingerId = -1;

	void Start () {
		scrWidth = Screen.width;
		scrHeight = Screen.height;
		scrRatio = scrWidth / 800f;
	}
	
	void Update () {
		if(tutorialMode) {
			foreach(Touch touch in Input.touches) {
				// A fingerId of -1 means no finger is tracked, so the first touch seen claims the
				// pager and other fingers are ignored until it lifts.
				if(fingerId < 0 || fingerId == touch.fingerId) {
					if(touch.phase == TouchPhase.Began) {
						fingerId = touch.fingerId;
						touchPos = touch.position;
					} else if(touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
						// Lifting a finger in the top-right corner (touch y grows upward) leaves
						// tutorial mode before any page change.
						if(touch.position.x > scrWidth / 6f * 5f) {
							if(touch.position.y > scrHeight / 5f * 4f) {
								tutorialMode = false;
								return;
							}
						}
						
						fingerId = -1;
						// A drag past a fifth of the screen width turns the page; adding or
						// subtracting scrWidth keeps the image where it was, e.g. at width 800 a
						// drag of -200 becomes offset 600 on the next page, then eases back to 0.
						if(Mathf.Abs(pageOffset) > scrWidth / 5f) {
							if(pageOffset < 0) {
								if(page < pages.Length - 1) {
									page++;
									pageOffset += scrWidth;
								}
							} else {
								if(page > 0) {
									page--;
									pageOffset -= scrWidth;
								}
							}
						}
					} else {
						// Offset is measured from where the finger went down, not from the
						// previous frame.
						pageOffset = touch.position.x - touchPos.x;
					}
				}
			}
			
			if(fingerId < 0) {
				// With no finger down the offset decays toward zero at about seven times its size
				// per second, sliding the page back to centre.
				pageOffset -= pageOffset * Time.deltaTime * 7f;
			}
		}
	}
	
	void OnGUI () {
		if(tutorialMode) {
			int i = page;
			Vector2 sz = new Vector2(pages[i].width * scrRatio, pages[i].height * scrRatio);
			Rect imgRect = new Rect((scrWidth - sz.x) / 2, (scrHeight - sz.y) / 2, sz.x, sz.y);
			imgRect.x += pageOffset;
			GUI.DrawTexture(imgRect, pages[i]);
			
			if(page > 0) {
				float tmp = imgRect.x;
				i = page - 1;
				imgRect.x -= scrWidth;
				GUI.DrawTexture(imgRect, pages[i]);
				imgRect.x = tmp;
			}
			
			if(page < pages.Length - 1) {
				i = page + 1;
				imgRect.x += scrWidth;
				GUI.DrawTexture(imgRect, pages[i]);
			}
			
			sz.x = pageIndis[0].width * scrRatio;
			sz.y = pageIndis[0].height * scrRatio;
			// Each dot is followed by a gap one dot wide, so n pages span 2n-1 dot widths, centred
			// horizontally.
			float x = (scrWidth - sz.x * (pages.Length * 2 - 1)) / 2;
			float y = scrHeight / 7f * 6f;
			for(i = 0; i < pages.Length; i++) {
				imgRect = new Rect(x, y, sz.x, sz.y);
				GUI.DrawTexture(imgRect, i == page ? pageIndis[1] : pageIndis[0]);
				x += sz.x * 2f;
			}
		} else {
			float y = scrHeight / 4f * 3f;
			Texture2D img = btns[0].normal.background;
			Vector2 sz = new Vector2(img.width * scrRatio, img.height * scrRatio);
			float x = scrWidth / 3f - sz.x / 2;

			Rect btnRect = new Rect(x, y, sz.x, sz.y);
			if(GUI.Button(btnRect, "", btns[0])) {
				Application.LoadLevel("MusicSelect");
			}
			
			img = btns[1].normal.background;
			sz = new Vector2(img.width * scrRatio, img.height * scrRatio);
			x = scrWidth / 3f * 2 - sz.x / 2;
			btnRect = new Rect(x, y, sz.x, sz.y);
			if(GUI.Button(btnRect, "", btns[1])) {
				tutorialMode = true;
			}
		}
	}
}
