/*
 * Keeps an ordered queue of notes parented under this object. AddNote appends a note and records
 * its time as the latest, and RemoveNote pops from the front after drawing its hit. Once the queue
 * empties, the group turns inactive and destroys its hit effect.
 */
using System.Collections.Generic;
using UnityEngine;

public class NoteGroup : MonoBehaviour 
{
	public float timeLast = 0;
	public HitFx hitFx;
	public List<Note> noteList = new List<Note>();
	public bool active = true;
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
		
	public void AddNote(Note note)
	{
		note.transform.parent = transform;
		noteList.Add(note);
		timeLast = note.timeNote;
	}
	
	public bool RemoveNote(bool success)
	{
		// Always works on the front entry, so callers must only call this while at least one note
		// remains.
		noteList[0].DrawHit();
		noteList.RemoveAt(0);
		
		if(noteList.Count == 0)
		{
			MakeInactive();
			return false;
		}
		
		return true;
	}
	
	public bool IsFirstNote(Note note)
	{
		return (noteList[0] == note);
	}
	
	public void MakeInactive()
	{
		active = false;
		if(hitFx != null) 
		{
			DestroyObject(hitFx.gameObject);
			hitFx = null;
		}
	}
		
	public void DrawAll()
	{
		foreach(Note note in noteList)
		{
			note.Draw();
		}
	}
}
