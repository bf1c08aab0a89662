/*
 * Animates a bubble that is given a random size, speed and one of four tints, fades in, rises and
 * is destroyed past y 1.5. When BgBase enables bubble touch, a tracked finger pulls the bubble
 * toward the touch at seven times its speed instead.
 */
using UnityEngine;

public class Bubble : MonoBehaviour {
    private BgBase scriptBase;
	private float speed;
	private Color color;
    private Transform form;
    private GUITexture gt;
    private Vector3 pos;
    private int fingerId;
    private int scrWidth, scrHeight;

    void Start() {
        scrWidth = Screen.width;
        scrHeight = Screen.height;
        form = transform;
        gt = GetComponent<GUITexture>();
        pos = form.localPosition;

        scriptBase = FindObjectOfType(typeof(BgBase)) as BgBase;

        float ratio = Random.Range(0.3f, 1.5f);
        // Smaller bubbles move faster: ratio 0.3 gives a speed of 0.17, and ratio 1.5 gives 0.05.
        speed = (2.0f - ratio) / 10;

        Rect rect = gt.pixelInset;
        rect.width *= ratio;
        rect.height *= ratio;
        // Scaling the offsets too keeps them in proportion to the new size.
        rect.x *= ratio;
        rect.y *= ratio;
        gt.pixelInset = rect;

        float alpha = 0;
        switch(Random.Range(0, 4)) {
            case 0:
                color = new Color(Random.Range(170/255f, 250/255f), Random.Range(70/255f, 100/255f), Random.Range(70/255f, 100/255f), alpha);
                break;
            case 1:
                color = new Color(Random.Range(70/255f, 100/255f), Random.Range(70/255f, 100/255f), Random.Range(170/255f, 250/255f), alpha);
                break;
            case 2:
                color = new Color(Random.Range(170/255f, 200/255f), Random.Range(170/255f, 200/255f), Random.Range(70/255f, 100/255f), alpha);
                break;
            case 3:
                color = new Color(Random.Range(70/255f, 100/255f), Random.Range(170/255f, 250/255f), Random.Range(70/255f, 100/255f), alpha);
                break;
        }
        gt.color = color;
    }
	
	void Update() {
        bool touchIn = false;
        Vector3 nowPos = form.localPosition;

        if (scriptBase.enableBubbleTouch) {
            foreach (Touch t in Input.touches) {
                if (t.phase == TouchPhase.Began) {
                    // Each new touch takes over tracking, so the last finger put down wins.
                    fingerId = t.fingerId;
                }

                if (t.fingerId == fingerId) {
                    // Converts pixels to the 0..1 screen units that a GUI texture's localPosition
                    // uses.
                    Vector3 v3 = new Vector3(t.position.x / scrWidth, t.position.y / scrHeight, 0);
                    nowPos = GoTo(nowPos, v3, speed * 7);
                    form.localPosition = nowPos;
                    touchIn = true;
                }
	        }
        }

        if (!touchIn) {
            // pos is the drift target and only advances while untouched, so after a touch ends the
            // bubble glides back toward it.
            pos.y += speed * Time.deltaTime;
            nowPos = GoTo(nowPos, pos, speed);

            if (nowPos.y >= 1.5f) {
                DestroyObject(gameObject);
            } else {
                form.localPosition = nowPos;
            }
        }

        // Alpha starts at 0 and reaches 1 after about one second.
        if (color.a < 1) {
            color.a += Time.deltaTime;
            gt.color = color;
        }
	}

	/// <summary>
	/// Moves pos1 toward pos2 by speed times frame time, and snaps to pos2 when it is closer than
	/// one step so it never overshoots.
	/// </summary>
	Vector3 GoTo(Vector3 pos1, Vector3 pos2, float speed) {
		Vector3 v = pos2 - pos1;
		float dist = Time.deltaTime * speed;
		if(v.magnitude < dist) {
			return pos2;
		}
		return pos1 + v.normalized * dist;
	}
}
