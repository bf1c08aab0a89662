/*
 * Holds a run of notes that are judged as one group. RunningRun appends notes and consumes them
 * from the front. The group is flagged inactive once it is emptied or missed.
 */
using UnityEngine;
using System.Collections.Generic;

public class NoteGroupRun : MonoBehaviour {
	public float timeLast;
	public List<NoteRun> noteList = new List<NoteRun>();
	public bool active = true;

	/// <summary>
	/// Hack
	/// </summary>
	public HitFx hitFx;

	void Start () {
	}

	void Update () {
	}

	public void AddNote(NoteRun note) {
		note.transform.parent = transform;
		noteList.Add(note);
		timeLast = note.timeNote;
	}

	/// <summary>
	/// The success argument is not read. Returns false after removing the last note, which also
	/// deactivates the group.
	/// </summary>
	public bool RemoveNote(bool success) {
		noteList[0].DrawHit();
		noteList.RemoveAt(0);

		if (noteList.Count == 0) {
			MakeInactive();
			return false;
		}

		return true;
	}

	public char GetNoteType() {
		if (noteList.Count == 0) return '0';
		return noteList[0].type;
	}

	public void MakeInactive() {
		active = false;
		if (hitFx != null) {
			DestroyObject(hitFx.gameObject);
			hitFx = null;
		}
	}
}
