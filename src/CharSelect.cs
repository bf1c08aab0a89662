/*
 * Builds a ring of selectable characters around this object and keeps the chosen one turned toward
 * -Z. Start spawns each prefab at the same offset while turning the parent by an equal step, which
 * spreads the children evenly around it. The selected index lives in MusicSelect.mMode on the main
 * camera and indexes chars directly. Update toggles visibility, turns taps into selections and
 * eases the ring toward the selected character. Tapping another character selects it and replays
 * its animation; tapping the selected one sets Global.mLane to 1 and hands off to
 * MusicSelect.HndlLaneSelect.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharSelect : MonoBehaviour {
    public Transform[] preChars;
    private Transform[] chars;

    private Camera theCamera;
    private MusicSelect musicSelect;
    private bool visible = true;
    private Dictionary<int, int> dicFingers = new Dictionary<int, int>();

    void Awake() {
    }

    void Start() {
        Vector3 pos = transform.position;
        pos.z += 0.9f;
        // Equal angular step per character: with 4 prefabs the parent turns 90 degrees after each
        // spawn.
        Vector3 v3 = new Vector3(0, 360.0f / preChars.Length, 0);
        chars = new Transform[preChars.Length];

        for (int i = 0; i < preChars.Length; i++) {
            Transform obj = Instantiate(preChars[i], pos, Quaternion.identity) as Transform;
            chars[i] = obj;
            obj.parent = transform;

            transform.Rotate(v3);
        }
        // Each child was attached at a different parent angle, so resetting the parent turns the
        // whole ring back while keeping the children spread.
        transform.rotation = Quaternion.identity;

        theCamera = Camera.main;

        musicSelect = Camera.main.GetComponent<MusicSelect>();
        ResetAnim();
        // mMode must lie in 0..preChars.Length-1 here, or the lookup throws.
        if (chars[musicSelect.mMode].animation != null) {
            chars[musicSelect.mMode].animation.Play();
        }
    }

    void Update() {
        // Activation changes only when the wanted state differs, not every frame.
        if (visible != NeedVisible()) {
            visible = !visible;
            foreach (Transform t in chars) {
                t.gameObject.SetActiveRecursively(visible);
            }
        }

        if (musicSelect.CanUi() && musicSelect.mModeSelect) {
            Touch[] ts = Input.touches;
            foreach (Touch t in ts) {
                RaycastHit hit;
                Ray ray = theCamera.ScreenPointToRay(t.position);
                // Stays -1 when the ray hits nothing or hits an object that is not one of the
                // characters.
                int i = -1;

                if (Physics.Raycast(ray.origin, ray.direction * 10, out hit)) {
                    for (int j=0; j<chars.Length; j++) {
                        if (hit.transform == chars[j]) {
                            i = j;
                            break;
                        }
                    }
                }

                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
                    int val;
                    // A tap counts only if the finger began on a character and ends on that same
                    // one; the finger's record is dropped whether or not it matched.
                    if (dicFingers.TryGetValue(t.fingerId, out val)) {
                        if (i == val) {
                            if (musicSelect.mMode != val) {
                                // 캐릭터 로딩
                                musicSelect.mMode = val;
                                HndlSelect();
                            } else {
                                Global.mLane = 1;
                                musicSelect.HndlLaneSelect();
                            }
                        }
                        dicFingers.Remove(t.fingerId);
                    }
                } else if (t.phase == TouchPhase.Began && i >= 0) {
                    // Records the character pressed by each finger, keyed by fingerId, so several
                    // fingers are tracked independently.
                    dicFingers[t.fingerId] = i;
                }
            }
        }

        // 캐릭터 이동 처리
        float ratio = Time.deltaTime * 9;
        // At 60 fps, 0.15 of the remaining turn is applied per frame; the clamp stops a long frame
        // from overshooting.
        if (ratio > 1) {
            ratio = 1;
        }
        Transform cha = chars[musicSelect.mMode];
        Vector3 diff = Quaternion.FromToRotation(Vector3.forward, cha.position - transform.position).eulerAngles;
        // The yaw is the selected character's direction from the ring centre. 180 minus it is the
        // turn that brings the character to -Z. For example, a yaw of 90 gives a 90-degree turn,
        // and a yaw of 180 gives none.
        float angle = 180 - diff.y;
        transform.Rotate(Vector3.up, angle * ratio);
        foreach (Transform t in chars) {
            // Characters without an animation are kept facing -Z whatever the ring's rotation.
            if (t.animation == null) {
                t.rotation = Quaternion.LookRotation(Vector3.back);
            }
        }
    }

    void ResetAnim() {
        foreach (Transform t in chars) {
            if (t.animation != null) {
                t.animation.clip.wrapMode = WrapMode.Once;
                ResetAnim(t.animation);
            }
        }
    }

    /// <summary>
    /// Rewind, Play, Sample and then Stop poses the model at the first frame of its clip and leaves
    /// it stopped.
    /// </summary>
    void ResetAnim(Animation anim) {
        anim.Rewind();
        anim.Play();
        anim.Sample();
        anim.Stop();
    }

    public void HndlSelect() {
        ResetAnim();
        if (chars[musicSelect.mMode].animation != null) {
            chars[musicSelect.mMode].animation.Play();
        }
    }

    /// <summary>
    /// Characters show during mode selection or whenever lane 1 is chosen.
    /// </summary>
    bool NeedVisible() {
        return musicSelect.mModeSelect || Global.mLane == 1;
    }
}
