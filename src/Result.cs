/*
 * Runs the results screen. Start clears the shared clip and notes, then fills the title, stars and
 * icons from Global. It works out a hit percentage and a rank index from Global.hitCounts, starts
 * the score upload and animates the texts in with iTween. The upload coroutine sets uploadComplete
 * and only then chains the album image fetch. Both OnGUI buttons ignore clicks until that flag is
 * set, then load MusicLoading in list or replay mode.
 */
using UnityEngine;
using System.Collections;

public class Result : BgBase 
{
	public Texture2D [] texRanks, lanes, speeds, modes;
	public GUIStyle btnList, btnRetry;
	public Renderer renRank;
	public TextMesh [] tmScores, tmNotes, title;
	public Renderer albumIcon;
	public Renderer [] mode;
	
	int percentHit;
	string percentHitString;
	int rank;
	bool uploadComplete = false;
	
	// Use this for initialization
	void Start () 
	{
		Global.mAudioClip = null;
		Global.mNotes = null;
		base.Start();
		
		if(Global.mAlbumImage != null)
			albumIcon.material.mainTexture = Global.mAlbumImage;
		title[0].text = Global.mTitle;
		title[1].text = Global.mArtist;
		
		string diffStar = string.Empty;
		for(int i = 0; i < Global.mDiff; i ++)
			diffStar += '*';
		title[2].text = diffStar;

		// Icon index is lane count minus one, shifted down two from 3 upward: 4 lanes gives 3-2=1,
		// 6 lanes gives 3.
		int idx = Global.mLane - 1;
		if(idx >= 3)
			idx -= 2;
		mode[0].material.mainTexture = lanes[idx];
		mode[1].material.mainTexture = modes[Global.mMode-1];
		
		// Buckets speed into four icons by thresholds, e.g. 2.0 is above 1.75 so index 2.
		if(Global.mSpeedRate > 2.5f)
			idx = 3;
		else if(Global.mSpeedRate > 1.75f)
			idx = 2;
		else if(Global.mSpeedRate > 1.25f)
			idx = 1;
		else
			idx = 0;
		mode[2].material.mainTexture = speeds[idx];
		
		int [] results = Global.hitCounts;
		int total = 0;
		for(int i = 0; i < Global.hitCounts.Length; i ++)
			total += Global.hitCounts[i];
		
		// Entry 0 is excluded from hits and integer division truncates. Counts {3,10,87} give
		// total 100, hit 97, percentHit 97 and goodPercent 10*100/97=10.
		int hit = total - Global.hitCounts[0];
		percentHit = (total > 0) ? hit * 100 / total : 0;		
		percentHitString = percentHit.ToString() + '%';
		int goodPercent = (hit > 0) ? results[1] * 100 / hit : 0;
		// Lower rank index is better. A zero entry 0 gives rank 0 or 1, and the example above
		// reaches the 95 branch with goodPercent 10, so rank 3.
		if(hit > 0)
		{
			if(results[0] == 0)
			{
				if(results[1] == 0) rank = 0;
				else rank = 1;
			}
			else if(percentHit >= 98)
			{
				if(goodPercent <= 5) rank = 2;
				else rank = 3;
			}
			else if(percentHit >= 95)
			{
				if(goodPercent <= 10) rank = 3;
				else rank = 4;
			}
			else if(percentHit >= 93)
			{
				if(goodPercent <= 20) rank = 4;
				else rank = 5;
			}
			else if(percentHit >= 90)
			{
				rank = 5;
			}
			else
			{
				rank = 6;
			}
		}
		else
		{
			rank = 6;
		}
		
		// Started after rank is set because the upload form sends it.
		StartCoroutine(UploadResult());
		
		renRank.material.mainTexture = texRanks[rank];
		
		tmScores[0].text = Global.bestScore.ToString();
		tmScores[1].text = Global.score.ToString();
		for(int i = 0; i < 3; i++)
		{
			// Fields show the counts in reverse: tmNotes[0] gets hitCounts[2], tmNotes[2] gets
			// hitCounts[0].
			tmNotes[i].text = Global.hitCounts[2-i].ToString();
		}
		tmNotes[3].text = percentHitString;
		
		float scaleTime 	= 0.8f;
		float delay 			= 0.4f;
		Hashtable iT 	= new Hashtable();
		iT.Add("x", 3f);
		iT.Add("time", scaleTime);
		iT.Add("delay", delay);
		iT.Add("easetype", iTween.EaseType.spring);
		iTween.ScaleFrom(tmScores[0].gameObject, iT);
		iTween.ScaleFrom(tmScores[1].gameObject, iT);
		// The rank tween starts at 1 second, after the scores at 0.4.
		iT["delay"] = 1f;
		iTween.ScaleFrom(renRank.gameObject, iT);
		
		iT = new Hashtable();
		iT.Add("alpha", 0.0f);
		iT.Add("time", scaleTime);
		iT.Add("delay", delay);
		iTween.FadeFrom(tmScores[0].gameObject, iT);
		iTween.FadeFrom(tmScores[1].gameObject, iT);
		iT["delay"] = 1f;
		iT.Add("easetype", iTween.EaseType.spring);
		iTween.FadeFrom(renRank.gameObject, iT);
		
		delay = 0.2f;
		iT = new Hashtable();
		iT.Add("scale", new Vector3(3.0f, 3.0f, 3.0f));
		iT.Add("time", scaleTime);
		iT.Add("easetype", iTween.EaseType.spring);
		iT.Add("delay", delay);
		// Each note field starts 0.2s after the previous: 0.2, 0.4, 0.6, 0.8.
		for(int i = 0; i < tmNotes.Length; i ++)
		{
			iTween.ScaleFrom(tmNotes[i].gameObject, iT);
			delay += 0.2f;
			iT["delay"] = delay;
		}
		
		delay = 0.2f;
		iT = new Hashtable();
		iT.Add("alpha", 0f);
		iT.Add("time", scaleTime);
		iT.Add("easetype", iTween.EaseType.spring);
		iT.Add("delay", delay);
		for(int i = 0; i < tmNotes.Length; i ++)
		{
			iTween.FadeFrom(tmNotes[i].gameObject, iT);
			delay += 0.2f;
			iT["delay"] = delay;
		}

	}
	
	// Update is called once per frame
	void Update () 
	{
		base.Update();
	}
	
	void OnGUI()
	{
		float x;
		float y = 0;
		Vector2 size;
		// Sizes follow the button textures scaled by scrRatio. The list button sits 0.7 of its
		// height above centre, and the retry button sits below it, overlapping by 20%.
		size.x = btnList.normal.background.width * scrRatio;
		size.y = btnList.normal.background.height * scrRatio;
		x = 0;
	 	y = scrHeight / 2 - size.y * 0.7f;
		
		Rect rt = new Rect(x, y, size.x, size.y);
		if(GUI.Button(rt, "", btnList))
		{
			if(uploadComplete)
			{
				PlayUi();
				MusicLoading.playScene = false;
				Application.LoadLevel("MusicLoading") ;
			}
		}
		
		y += size.y - size.y * 0.2f;
		size.x = btnRetry.normal.background.width * scrRatio;
		size.y = btnRetry.normal.background.height * scrRatio;
		rt = new Rect(x, y, size.x, size.y);
		if(GUI.Button(rt, "", btnRetry))
		{
			if(uploadComplete)
			{
				PlayUi();
				MusicLoading.playScene = true;
				Application.LoadLevel("MusicLoading") ;
			}
		}
	}
	
     IEnumerator UploadResult()
	{		
		WWWForm form = new WWWForm();
		form.AddField("musicid", Global.mMusicId);
		form.AddField("lane", Global.mLane);
		form.AddField("mode", Global.mMode);
		form.AddField("score", Global.score);
		form.AddField("rank", rank);
		Global.GetLoginParam(form);
		
		string url = Global.GetBaseUrl() + "endplay";
		WWW www = new WWW(url, form);
		yield return www;
		if (www.error == null)
		{
		}
		
		// Set whether or not the request errored, so the buttons unlock either way.
		uploadComplete = true;
		StartCoroutine(LoadImage());
	}
	
	IEnumerator LoadImage()
	{
		// Fetched only when no image is cached, and on error the icon keeps its current texture.
		if(Global.mAlbumImage == null)
		{
			string url = Global.GetBaseUrl() + "getdata";
			WWWForm form = new WWWForm();
			form.AddField("musicid", Global.mMusicId);
			form.AddField("file", "image");
			WWW www = new WWW(url, form);
			yield return www;
			if (www.error == null)
			{
				Global.mAlbumImage = www.texture;
				albumIcon.material.mainTexture = Global.mAlbumImage;
			}
		}
	}
}
