/*
 * A loading screen that fetches one song's data and then starts play. When playScene is set, Start
 * deletes the cached folders of other songs and runs Download. Download checks with the server
 * unless this is a preplay, then fetches the jacket image, the audio and the note chart one after
 * another, and loads the play scene that fits the lane. OnGUI draws a random tip and a progress
 * bar built from phase and the request in flight. The download steps share the filename, www,
 * wwwSav and phase fields, so Download sets filename before each DownloadFile call and reads www
 * after it.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using JsonFx.Json;

public class MusicLoading : BgBase {
	/// <summary>
	/// When false, Start only loads MusicSelect, and OnGUI shows DisplayLoading instead of the bar.
	/// </summary>
	public static bool playScene = true;
	public GUIStyle lblTip;
	public Texture2D texTip;
	public Texture2D[] texProgress;
	public Font[] fonts;
	private string mPathHome;
	private string filename;
	private bool canPlay;
	private class Result {
		public bool result;
	}
	private class StartplayResult {
		public bool result;
		public int coin;
	}
	private string tipMsg;
	private string[] tipMsgs = {
		"Boost your skills! Keep up your cool moves and challenge yourself for the best record!",
		"'Rhythm Run' mode = new type of rhythm action.",
		"More stars mean tougher notes and moves!",
		"If you are new to 'Rhythm Run mode', go easy with lower levels.",
		"When a combo is continued until the combo gauge is filled, the 'Fever Mode' will be triggered.",
		"Your score is multiplied by the number on the combo gauge.",
		"Once you buy a song, it can be played both in Rhythm Tap and Rhythm Run mode.",
		"You can change the note speed on the music select screen.",
	};
	private WWW www;
	private WWW wwwSav;
	/// <summary>
	/// Counts files fetched over the network. A file read from the cache does not add to it.
	/// </summary>
	private int phase;

	private void Awake() {
		Global.mAudioClip = null;
		Global.mNotes = null;
	}

	// Use this for initialization
	private void Start() {
		base.Start();
		if (scrWidth <= 640f) {
			txtRatio = 0.5f;
			lblTip.font = fonts[0];
		}
		
		if (playScene) {
			string path= Global.GetMusicPath();
			Debug.Log(path);
			
			try {
				string[] dirs = Directory.GetDirectories(path);
				foreach(string d in dirs) {
					// Each subfolder name is parsed as a music id, and every folder except the
					// current song's is deleted with its contents.
					int id = int.Parse(d.Substring(d.LastIndexOf('/')+1));
					if (id != Global.mMusicId) {
						Directory.Delete(d, true);
					}

				}
			} catch (IOException e) {
				Debug.Log("IOException " + e.Message);
			}

			// This ends in "/" because file names are appended to it directly.
			mPathHome = path + Global.mMusicId + "/";
			
			Debug.Log (mPathHome);
			Directory.CreateDirectory(mPathHome);

			StartCoroutine(Download());
		} else {
			Application.LoadLevelAsync("MusicSelect");	
		}
		
		tipMsg = tipMsgs[Random.Range(0, tipMsgs.Length)];
	}
	



	// Update is called once per frame
	private void Update () {
	
	}
	
	private void OnGUI() {
		if (Global.mBgImage != null) {
			Texture2D tex = Global.mBgImage;
			Rect rect = new Rect(0, 0, scrWidth, scrHeight);
			GUI.DrawTexture(rect, tex, ScaleMode.ScaleAndCrop);
		}

		Texture2D t = texTip;
		Vector2 xy;
		xy.x = scrWidth;
		xy.y = texTip.height * scrRatio;
		Rect r = new Rect(0, scrHeight - xy.y, xy.x, xy.y);
		GUI.DrawTexture(r, t);
		float d = scrWidth / 8f;
		r.width -= d * 2;
		r.x += d;
		GUI.Label(r, tipMsg, lblTip);		

		if (playScene) {
			// wwwSav equals www only while a DownloadFile request is running, so canplay and
			// startplay requests add nothing. For example, phase 1 with a request at 0.5 gives 1/3
			// + 0.5/3 = 0.5.
			float progress = phase / 3.0f + ((www != null && www == wwwSav) ? www.progress / 3.0f : 0);
			if (progress > 1.0f) {
				progress = 1.0f;
			}
			t = texProgress[0];
			xy.x = t.width * scrRatio;
			xy.y = t.height * scrRatio;
			r = new Rect((scrWidth - xy.x) / 2, (scrHeight - xy.y) / 2, xy.x, xy.y);
			GUI.DrawTexture(r, t);

			// Only the width is scaled, and the fill stays centred over the background bar.
			xy.x *= progress;
			r = new Rect((scrWidth - xy.x) / 2, (scrHeight - xy.y) / 2, xy.x, xy.y);
			GUI.DrawTexture(r, texProgress[1], ScaleMode.StretchToFill);
		} else {
			DisplayLoading();
		}
	}

	private IEnumerator Download() {
		if (!Global.mPreplay) {
			yield return StartCoroutine(CanPlay());
		} else {
			canPlay = true;
		}

		// canPlay is true only if CanPlay got a reply whose result was true, or if this is a
		// preplay.
		if (canPlay) {
			filename = "jacket.png";
			yield return StartCoroutine(DownloadFile(true));
			if (www.error == null) {
				Global.mBgImage = www.texture;
		
				filename = "music.mp3";
				yield return StartCoroutine(DownloadFile(true));
			
				if (www.error == null) {
					Global.mAudioClip = www.audioClip;
					if (Global.mLane == 1) {
						// Lane 1 uses the prefix "R". Any other lane uses its number, so lane 4
						// gives "4" followed by the mode string.
						filename = string.Format("R{0}.txt", Global.GetModeStr());
					} else {
						filename = string.Format("{0}{1}.txt", Global.mLane, Global.GetModeStr());
					}
	
					yield return StartCoroutine(DownloadFile(false));
					if (www.error == null) {
						Global.mNotes = www.text.Split('\n');

						string keyName = "play" + Global.mMusicId;
						// Adds one to this song's play count in PlayerPrefs, starting from 0.
						PlayerPrefs.SetInt(keyName,PlayerPrefs.GetInt(keyName,0)+1);
						PlayerPrefs.Save();
		
						if (!Global.mPreplay) {			// start play
							yield return StartCoroutine(StartPlay());
						}

						if (Global.mLane == 1) {
							Application.LoadLevelAsync("PlayRun");
						} else {
							Application.LoadLevelAsync("PlayTap");
						}
					} else {
						HndlError();
					}
				} else {
					HndlError();
				}
			} else {
				HndlError();
			}
		} else {
			HndlError();
		}
	}

	private IEnumerator DownloadFile(bool save) {
		bool fDone = false;
		int tries = 0;
		// A saved file that already exists skips the network. Unsaved files are always fetched,
		// with up to three tries.
		if (!save || !File.Exists(mPathHome + filename)) {
			do {
				Debug.Log("Downloading " + filename);
				WWWForm form = new WWWForm();
				form.AddField("musicid", Global.mMusicId);
				form.AddField("file", filename);
				Global.GetLoginParam(form);

				string url = Global.GetBaseUrl() + (Global.mPreplay? "getpreplay": "getmusic");
				wwwSav = www = new WWW(url, form);
				yield return www;
				if (www.error == null) {
					fDone = true;
					wwwSav = null;
					// wwwSav is cleared so the finished request is not counted again next to the
					// phase it just added.
					phase++;
					if (save) {
						FileStream fs = File.Create(mPathHome + filename);
						fs.Write(www.bytes, 0, www.bytes.Length);
						fs.Close();
					}
				}
			} while (!fDone && ++tries < 3);
		}

		// use cache file
		if (save) {
			// Loads the saved file through WWW so Download can read it as a texture or audio clip.
			www = new WWW("file://" + mPathHome + filename);
			yield return www;
		}
	}
	private IEnumerator CanPlay() {
		WWWForm form = new WWWForm();
		form.AddField("musicid", Global.mMusicId);
		Global.GetLoginParam(form);
				
		string url = Global.GetBaseUrl() + "canplay";
		www = new WWW(url, form);
		yield return www;
		if (www.error == null) {
			Result result = JsonReader.Deserialize<Result>(www.text);
			if (result != null && result.result) {
				canPlay = true;
			}
		}
	}

	private IEnumerator StartPlay() {
		WWWForm form = new WWWForm();
		form.AddField("musicid", Global.mMusicId);
		Global.GetLoginParam(form);
		
		string url = Global.GetBaseUrl() + "startplay";
		www = new WWW(url, form);
		yield return www;
Debug.Log(www.text);
		if (www.error == null) {
			StartplayResult result = JsonReader.Deserialize<StartplayResult>(www.text);
			if (result != null && result.result) {
				// The coin count changes only if the reply parses and its result is true.
				Global.mCoin = result.coin;
			}
		}
	}

	private void HndlError() {
		Application.LoadLevel("MusicSelect");
	}
}
