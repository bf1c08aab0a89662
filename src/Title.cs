/*
 * Logs in to a server on scene start and then either moves straight on to the MusicSelect scene or
 * shows a swipeable set of notice images first. If the device id is empty, the app quits;
 * otherwise the Login coroutine and an intro movie start. A successful login stores the coin count
 * and user id in Global and keeps the notice file names. Each notice image is fetched by GetNotice
 * only when its page becomes current. Update turns one-finger drags into page changes, and OnGUI
 * draws the pages, dot indicators and a close button. Login and GetNotice share mDownloading, so
 * only one request runs at a time, and a loading overlay shows while it or mTransition is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;

public class Title : BgBase {
	private class LoginResult
	{
		public bool result;
		public int coin;
		public string[] notice;
		public long userid;
	}
	public Texture2D texNetError;
	public GUIStyle btnClose;
	private bool fLoginDone;
	private string[] noticeFiles;
	private Texture2D[] pages;
	private int page;
	private float pageOffset;
	private Vector2 touchPos;
	/// <summary>
	/// -1 means no finger is tracked; only the first finger to touch down is followed until it
	/// lifts.
	/// </summary>
	private int fingerId = -1;
	private bool mDownloading;
	private bool mTransition;
	public Texture2D[] pageIndis;
	
	
	// Use this for initialization
	void Start () {
		base.Start();
		string udid = Iap.GetUdid();
		if(udid == null || udid.Length == 0){
			Application.Quit();
			return;
		}
		StartCoroutine(Login());
		
		iPhoneUtils.PlayMovie("intro.mp4", Color.black, iPhoneMovieControlMode.CancelOnTouch);
	}
	
	// Update is called once per frame
	void Update () {
		if(pages == null || pages.Length == 0){
			return;
		}
		//--touch
		Touch[] touches = Input.touches;
		foreach(Touch t in touches){
			if(t.phase == TouchPhase.Began){
				if(fingerId < 0){
					fingerId = t.fingerId;
					touchPos = t.position;
				}
			}else if(t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled){
				if(fingerId == t.fingerId){
					fingerId = -1;
					// A swipe counts only past a fifth of the screen width, e.g. more than 128 px
					// when it is 640. Adding or subtracting scrWidth keeps the new page where the
					// drag left it, so it eases into place.
					if(Mathf.Abs(pageOffset) > scrWidth / 5){
						if(pageOffset < 0){
							if(page < pages.Length - 1){
								page++;
								pageOffset += scrWidth;
							}
						}else{
							if(page > 0){
								page--;
								pageOffset -= scrWidth;
							}
						}
						StartCoroutine(GetNotice());
					}
				}
			}else if(fingerId == t.fingerId){
				pageOffset = t.position.x - touchPos.x;
			}
		}
		if(fingerId < 0){
			// The offset shrinks by k of itself each frame, about 0.15 at 60 fps; capping k at 1
			// stops a long frame from overshooting past zero.
			float k = Time.deltaTime * 9;
			if(k > 1) k = 1;
			pageOffset -= pageOffset * k;
		}
	}
	
	void OnGUI() {
		if(fLoginDone){
			Vector2 size;
			if(Global.mLogin){
				if(pages != null && pages.Length > 0){
					int p = page;
					Rect r;
					size.x = scrWidth;
					size.y = scrHeight;
					r = new Rect((scrWidth - size.x) / 2, (scrHeight - size.y) / 2, size.x, size.y);
					r.x += pageOffset;
					if(pages[p] != null){
						GUI.DrawTexture(r, pages[p], ScaleMode.ScaleToFit);
					}
					if(page > 0){
						float ox = r.x;
						p = page - 1;
						r.x -= scrWidth;
						if(pages[p] != null){
							GUI.DrawTexture(r, pages[p], ScaleMode.ScaleToFit);
						}
						r.x = ox;
					}
					if(page < pages.Length - 1){
						p = page + 1;
						r.x += scrWidth;
						if(pages[p] != null){
							GUI.DrawTexture(r, pages[p], ScaleMode.ScaleToFit);
						}
					}
					if(pages.Length > 1){
						size.x = pageIndis[0].width * scrRatio;
						size.y = pageIndis[0].height * scrRatio;
						// Each dot is followed by a gap one dot wide, so n dots span 2n-1 widths;
						// for 3 dots 10 px wide, that is 50 px, centred.
						float x = (scrWidth - size.x * (pages.Length * 2 - 1)) / 2f;
						float y = scrHeight * 0.9f;
						for(int i = 0; i < pages.Length; i++){
							r = new Rect(x, y, size.x, size.y);
							GUI.DrawTexture(r, i == page ? pageIndis[1] : pageIndis[0]);
							x += size.x * 2;
						}
					}
				}
			}else{
				GUI.DrawTexture(new Rect(0, 0, scrWidth, scrHeight), texNetError, ScaleMode.ScaleAndCrop);
			}

			
			Texture2D tex = btnClose.normal.background;
			size.x = tex.width * scrRatio;
			size.y = tex.height * scrRatio;
			// The button is hidden once a scene load has begun, so it cannot start a second one.
			if(!mTransition && GUI.Button(new Rect(scrWidth - size.x - 20, scrHeight - size.y - 20, size.x, size.y), string.Empty, btnClose)){
				PlayUi();
				if(Global.mLogin){
					mTransition = true;
					Application.LoadLevelAsync("MusicSelect");
				}else{
					Application.Quit();
				}
			}
		}
		if(mDownloading || mTransition){
			DisplayLoading();
		}
	}
	
	private IEnumerator Login()
	{
		Debug.Log("Login");
		// Global.mLogin can already be set from an earlier login, and then no request is sent.
		if(!Global.mLogin){
			mDownloading = true;
			WWWForm form = new WWWForm();
			Global.GetLoginParam(form);
			string url = Global.GetBaseUrl() + "login";
			WWW www = new WWW(url, form);
			yield return www;
			Debug.Log(www.text);
			if(www.error == null) {
				try{
					LoginResult r = JsonReader.Deserialize<LoginResult>(www.text);
					if(r != null && r.result){
						Global.mLogin = true;
						Global.mCoin = r.coin;
						Global.mUserId = r.userid;
						if(r.notice != null){
							List<string> fl = new List<string>(r.notice);
							// Sorting makes the page order follow the file names, not the server's
							// order.
							fl.Sort();
							noticeFiles = fl.ToArray();
						}
					}
				}catch{
				}
			}
			mDownloading = false;
		}
		fLoginDone = true;
		if(Global.mLogin){
			if(noticeFiles == null || noticeFiles.Length == 0){
				mTransition = true;
				Application.LoadLevelAsync("MusicSelect");
			}else{
				pages = new Texture2D[noticeFiles.Length];
				StartCoroutine(GetNotice());
			}
		}
		
	}

	private IEnumerator GetNotice()
	{
		// If a request is already running, this call does nothing, and the page stays blank until
		// a later swipe calls GetNotice again.
		if(pages[page] == null && !mDownloading){
			// The index is captured because the user can change page while the download runs.
			int pageToDownload = page;
			mDownloading = true;
			WWWForm form = new WWWForm();
			form.AddField("file", noticeFiles[pageToDownload]);
			form.AddField("bid", Global.GetBundleId());
			string url = Global.GetBaseUrl() + "getnotice";
			WWW www = new WWW(url, form);
			yield return www;
			if(www.error == null) {
				// A failed download leaves the slot null, and OnGUI skips null pages.
				pages[pageToDownload] = www.texture;
			}
			mDownloading = false;
		}
	}
}
