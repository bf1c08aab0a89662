/*
 * Plays a preview of the selected song while MusicSelect shows popup 11, crossfading it against
 * the background source. Update watches the selection and drives a phase machine: 1 starts silent
 * playback, 2 fades in over 1.5 s, 3 holds, and 11 fades out and stops. Listen downloads the
 * preview, caches it as a file and arms phase 1.
 */
using UnityEngine;
using System.Collections;

public class Prelisten : MonoBehaviour 
{
	MusicSelect musicSelect;
	AudioSource audioSrc;
	public AudioSource audioSrcBg;
	int musicId = 0;
	int phase = 0;
	float elap = 0f;
	float phase1end = 1.5f;

	// Use this for initialization
	void Start () 
	{
		musicSelect = Camera.main.GetComponent<MusicSelect>();
		audioSrc = GetComponent<AudioSource>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(musicSelect.mPopup == 11)
		{
			if(musicId != musicSelect.musicIdSelected)
			{
				audioSrc.Stop();
				phase = 11;
				musicId = musicSelect.musicIdSelected;
				StartCoroutine(Listen());
			}
		}
		else
		{
			// Closing the popup forces fade-out every frame and clears musicId, so reopening on
			// the same song fetches it again.
			phase = 11;	// fade out;
			musicId = 0;
		}
		
		switch(phase)
		{
		case 1: 
			phase ++;
			audioSrc.volume = 0;
			audioSrc.Play(); 
			break;
		case 2: 
			elap += Time.deltaTime;
			if(elap >= phase1end) 
			{
				elap = phase1end;
				phase ++;
			}
			if(!audioSrc.isPlaying) audioSrc.Play();
			// Volumes are complementary: at elap 0.75 both sources play at 0.5.
			audioSrc.volume = elap / phase1end;
			audioSrcBg.volume = 1f - audioSrc.volume;
			break;
		case 11: 
			elap -= Time.deltaTime;
			if(elap <= 0f) 
			{
				elap = 0f;
				phase ++;
				audioSrc.Stop();
			}
			audioSrc.volume = elap / phase1end;
			audioSrcBg.volume = 1f - audioSrc.volume;
			break;
		}
	}
		
	IEnumerator Listen()
	{
		Debug.Log("Prelisten");
		int idToListen = musicId;
		WWWForm form = new WWWForm();
		form.AddField("musicid", idToListen);
		form.AddField("file", "listen");
		string url = Global.GetBaseUrl() + "getdata";
		
		WWW www = new WWW(url, form);
		yield return www;
		// The clip is used only if the download succeeded, nothing is playing and the selection is
		// still the one requested.
		if (www.error == null && !audioSrc.isPlaying && musicId == idToListen)
		{
			string path = Application.temporaryCachePath + "/listen.mp3";
			Debug.Log(path);
			System.IO.FileStream fs = System.IO.File.Create(path);
			fs.Write(www.bytes, 0, www.bytes.Length);
			fs.Close();
			
			www = new WWW("file://" + path);
			audioSrc.clip = www.audioClip;
			elap = 0f;
			phase = 1;
		}
	}
}
