/*
 * Runs the song selection screen: a home view with lane, vibrate and speed controls, then a
 * scrolling song list, a shop with coin and album tabs, a song detail panel, and a two-step tstore
 * purchase dialog, all drawn in immediate mode from OnGUI. Server lists and purchases run in
 * coroutines that post a WWWForm and parse the JSON reply with JsonFx. While one runs,
 * mDownloading is set. Together with mPaying and transition, that flag makes IsProcessing block
 * input. Update handles Escape, drag scrolling with inertia, and easing of the camera and list
 * panel, and mPopup picks which panel OnGUI draws. Choices are copied into Global before another
 * scene is loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;
 
public class MusicSelect : BgBase {
	/// <summary>
	/// Suffix added to the tstore price strings in the purchase dialog, both to the raw price and
	/// to the price after cash is taken off.
	/// </summary>
	private const string krwon = "원";

	/// <summary>
	/// Reply of both buymusic and buyalbum. Only when result is true is the purchase applied, and
	/// coin then replaces Global.mCoin as the new balance.
	/// </summary>
	class BuymusicResult {
		public bool result;
		public int coin;
	}

	/// <summary>
	/// Reply of listmusic; its musics array replaces mMusics.
	/// </summary>
	class Result {
		public Music[] musics;
	}

	/// <summary>
	/// One song from listmusic. A cnt above zero counts as owned, and BuyMusic and BuyAlbum set it
	/// to 9999. A fee of 0 marks the song free, lvl is drawn as that many stars, and rank indexes
	/// texRanks only when score is above zero. The image field is filled later by LoadImages.
	/// </summary>
	class Music {
		public int musicid;
		public string title;
		public string artist;
		public int price;
		public int fee;
		public short lvl;
		public int cnt;
		public int score;
		public byte rank;
		public Texture2D image;

		/// <summary>
		/// FilterList overwrites this from the PlayerPrefs key "play" plus the musicid before
		/// sorting the played category.
		/// </summary>
		public int cntPlayed;
	}

	class AlbumList {
		public Album[] albums;
	}

	/// <summary>
	/// Album from listalbum. BuyAlbum is offered when coins cover newprice, while price is shown
	/// only as the original price and used for the sale percentage.
	/// </summary>
	class Album {
		public int albumid;
		public string title;
		public string artist;
		public int price;
		public int newprice;
		public string msg;
		public Texture2D image;
	}

	/// <summary>
	/// Reply of listalbummusic. Only musics is read here.
	/// </summary>
	class AlbumMusicList {
		public int albumid;
		public AlbumMusic[] musics;
	}

	/// <summary>
	/// Song inside the selected album. If any entry has cnt 0, the album buy button is shown
	/// instead of the purchased label.
	/// </summary>
	class AlbumMusic {
		public int musicid;
		public string title;
		public string artist;
		public int price;
		public int newprice;
		public int cnt;
	}

	/// <summary>
	/// Full server list for the current lane and mode. mMusicList is the category-filtered view of
	/// it that is drawn, scrolled and clamped. All four arrays start empty, so Length and foreach
	/// work before any reply arrives.
	/// </summary>
	private Music[] mMusics = new Music[] {};
	private Music[] mMusicList = new Music[] {};
	private Album[] mAlbums = new Album[] {};
	private AlbumMusic[] mAlbumMusics = new AlbumMusic[] {};

	public GUISkin skin;
	public Texture2D[] texRanks;
	public Texture2D bgList;
	public GUIStyle label1;
	public GUIStyle label2;
	public GUIStyle label3;
	public GUIStyle labelStar;
	public GUIStyle[] btnsTop;
	public GUIStyle[] btnLanes;
	public GUIStyle[] btnCates;
	public GUIStyle[] btnModes;
	public GUIStyle lblCoin;
	public GUIStyle lblValue;
	public Texture2D texPoint;
	public Texture2D[] texFrames;
	public Texture2D texDiffiTitle;
	public GUIStyle btnBack;
	public Texture2D texHome;
	public Font[] fonts;
	public Texture2D texModeFrame;
	public GUIStyle[] btnShops;
	public Texture2D texLoading;
	public GUIStyle btnFacebook;
	public GUIStyle btnList;
	public GUIStyle btnListOn;
	public Texture2D albumTexture;
	public GUITexture caption;
	public Texture2D[] texsCaption;
				
	public GUIStyle btnClose;
	public GUIStyle btnLeft;
	public GUIStyle btnRight;
	public Texture2D[] texCoins;
	public Texture2D[] texCoinsKr;
	public Texture2D texCoin;
	public GUIStyle btnBuy;
	public GUIStyle btnPlay;
	public GUIStyle btnPreplay;
	public GUIStyle[] btnDetails;
	public GUIStyle[] btnSpeed;
	public GUIStyle btnVibrate;
	public GUIStyle[] btnSpeedToggle;
	public Texture2D texSpeed;
	/// <summary>
	/// Index of the coin pack shown in the carousel. It also picks the product in the buy switch,
	/// whose cases cover 0 to 4.
	/// </summary>
	private int idxCoin;

	public Texture2D tstoreBg;
	public GUIStyle[] tstoreBtns;

	public Texture2D tstoreOtpBg;
	public GUIStyle[] tstoreOtpBtns;

	public GUIStyle tstoreLabel;
	public GUIStyle tstoreTcashBtn;

	/// <summary>
	/// List category: 0 shows every song, 1 shows songs played at least once ordered by play count,
	/// and 2 shows songs with cnt above zero.
	/// </summary>
	private int mCate;
	/// <summary>
	/// Zero-based difficulty. Global.mMode and the server mode field are one-based, so Awake
	/// subtracts 1 and ReceiveList and PlayGame add it back.
	/// </summary>
	public int mMode;
	/// <summary>
	/// Speed step 0 to 3. SetSpeed maps these steps to rates of 1.0, 1.5, 2.0 and 3.0.
	/// </summary>
	private int mSpeed;
	/// <summary>
	/// Viewport of the last list drawn, kept in GUI coordinates. A touch that begins inside it
	/// starts drag tracking in Update.
	/// </summary>
	private Rect rectList;
	/// <summary>
	/// Fling velocity, taken from the last per-frame drag delta of a lifted finger. It decays in
	/// Update while no finger is down.
	/// </summary>
	private float scrollPower;
	private float scrollPos;
	/// <summary>
	/// Set while a list or purchase request is pending. Each request coroutine does nothing if it
	/// is already set, so a second request is dropped rather than queued. It also stops the image
	/// loaders between downloads.
	/// </summary>
	private bool mDownloading;
	/// <summary>
	/// True on the home view with lane buttons, false while a song list is shown.
	/// </summary>
	public bool mModeSelect = true;
	/// <summary>
	/// Set when a coin pack buy is pressed. It is cleared by HndlFinishTransaction, or at once on
	/// the playIap path.
	/// </summary>
	public bool mPaying;
	public bool mDiffiSelect;

	/// <summary>
	/// Panel code: 0 is the list, 1 the coin shop, 2 the album list, 3 the songs of one album, and
	/// 11 the song detail. IsPopUp treats every value above zero as a popup.
	/// </summary>
	public int mPopup;
	/// <summary>
	/// When above zero, OnGUI draws the tstore dialog in place of the list panel. Value 1 shows the
	/// product and price, and any other value shows the code keypad.
	/// </summary>
	public int mTstoreMode;
	/// <summary>
	/// Count of code digits entered correctly so far, from 0 to 4.
	/// </summary>
	private int tstoreOtpIdx;
	private int[] tstoreOtp = new int[4];
	/// <summary>
	/// Whether the shown tstorecash balance is taken off the displayed price. It is forced off when
	/// that balance is zero and passed to IapDelegate on completion.
	/// </summary>
	private bool tstoreTcash;
	/// <summary>
	/// Either texCoins or texCoinsKr, chosen in Start by bundle id suffix.
	/// </summary>
	private Texture2D[] texCoinsToUse;
	public int musicIdSelected;
	private Music musicSelected;
	private Album albumSelected;

	/// <summary>
	/// Image cache keyed by musicid. A failed download is stored as null, so the loaders treat that
	/// id as done and do not request it again.
	/// </summary>
	private Dictionary<int, Texture2D> dicImage = new Dictionary<int, Texture2D>();
	private Dictionary<int, Texture2D> dicAlbumImage = new Dictionary<int, Texture2D>();
	/// <summary>
	/// Camera target while a song list is shown. posCamera, captured in Start, is the home view
	/// target.
	/// </summary>
	private Vector3 posCamera2 = new Vector3( 0.4329281F, 0.3680468F, -2.63534F);
	
	/// <summary>
	/// Left edge of the list panel. Update eases it toward scrWidth, which puts the panel off
	/// screen, or toward scrWidth minus the panel width.
	/// </summary>
	private float xBase;
	private float cxList, cxListBg, cyListBg;
	
	private bool transition;
	private bool vibrate;
	private bool playIap;
	private bool escKey;
	
	private CharSelect charSelect;
	private Vector3 posCamera;
	private float coinOffset;
	
	/// <summary>
	/// Cleared once a touch moves. List and album cells react to taps only while it is still true,
	/// so a drag does not select a cell.
	/// </summary>
	private bool touchStationary = true;
	/// <summary>
	/// Fingers that began inside rectList, keyed by fingerId, each holding its last position and
	/// per-frame delta.
	/// </summary>
	private Dictionary<int, TouchData> dicTouch = new Dictionary<int, TouchData>();
	class TouchData {
		public int fingerId;
		public Vector2 pos, dir;
	}
	
	void Awake() {
		// Restores mode and category from Global, with Global.mMode being one-based. A returning
		// player with a song already chosen goes straight to the list view. ChgMode(false) only
		// swaps the caption, so it does not need charSelect, which Start assigns later.
		ClearList();
		
		Global.mBgImage = null;
		mMode = Global.mMode-1;
		mCate = Global.mCate;
		if (Global.mMusicId > 0) ChgMode(false);
	}

    // Use this for initialization
    void Start () {
		base.Start();
		
		string bid = Global.GetBundleId();
		// These bundle suffixes use the IapDroid Play path, and its buy call clears mPaying
		// immediately.
		if (bid.EndsWith("playgl") || bid.EndsWith("playus") || bid.EndsWith("playus2")|| bid.EndsWith("playkr")) {
			playIap = true;
			IapDroid.PlayInit();
		}
		
		if (bid.EndsWith("RTapSK") || bid.EndsWith("RTapLG") || bid.EndsWith("playkr")) {
			texCoinsToUse = texCoinsKr;
		}
		else {
			texCoinsToUse = texCoins;
		}
		
		// Narrow screens halve the text ratio and switch to smaller fonts, so the fonts array
		// needs at least three entries.
		if (scrWidth <= 640) {
			txtRatio = 0.5F;
			label1.font = fonts[1];
			label2.font = fonts[1];
			label3.font = fonts[0];
			lblCoin.font = fonts[2];
			lblValue.font = fonts[1];
			labelStar.font = fonts[0];
		}
		
		charSelect = GameObject.Find("Select").GetComponent<CharSelect>();
		posCamera = transform.position;
		
		// The panel starts off screen to the right, and Update slides it in.
		xBase = scrWidth;
		cxListBg = bgList.width * scrRatio;
		cyListBg = bgList.height * scrRatio;
		cxList = btnList.normal.background.width * scrRatio;

		// Awake may already have switched to the list view, so the list is fetched here, once the
		// component is fully set up.
		if (!mModeSelect) {
			RefreshList();
		}
		// A missing preference defaults to 1, which means vibration is on.
		vibrate = Global.mVibrate = PlayerPrefs.GetInt("vibrate", 1) != 0;
		
		// 게임내 배속 값 변경 (이전 값으로 초기화 기록)
		Global.mSpeedRate = PlayerPrefs.GetFloat("speed", 1.0f);
		// Rounds the saved rate to the nearest speed step using midpoints between the steps. For
		// example, 1.5 fails > 1.75 but passes > 1.25, giving step 1, and 3.0 gives step 3.
		if (Global.mSpeedRate > 2.5F) {
			mSpeed = 3;
		}
		else if (Global.mSpeedRate > 1.75F) {
			mSpeed = 2;
		}
		else if (Global.mSpeedRate > 1.25F) {
			mSpeed = 1;
		}
		else {
			mSpeed = 0;
		}
    }

    // Update is called once per frame
    void Update () {
		// Acts only on the frame the key state changes to pressed, not while it is held. On the
		// bare home view Escape quits, and anywhere else it steps back through HndlBack.
		if (escKey != Input.GetKey(KeyCode.Escape)) {
			escKey = Input.GetKey(KeyCode.Escape);
			if (escKey) {
				if (mModeSelect && mPopup == 0) {
					Application.Quit();
					return;
				}
				else {
					HndlBack();
				}
			}
		}
		
		foreach (var touch in Input.touches) {
			TouchData dicData = null;
			dicTouch.TryGetValue(touch.fingerId, out dicData);
			// A lifted finger hands its last frame delta over as fling velocity and stops being
			// tracked.
			if (touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended) {
				if (dicData != null) {
					scrollPower = dicData.dir.y;
					dicTouch.Remove(dicData.fingerId);
				}
			}
			else if (touch.phase == TouchPhase.Began) {
				Vector2 pos = touch.position;
				// Touch positions count y from the bottom while GUI rects count it from the top,
				// so y is flipped before testing against rectList.
				pos.y = Screen.height - pos.y;
				if (rectList.Contains(pos)) {
					dicData = new TouchData();
					dicData.fingerId = touch.fingerId;
					// The stored position stays in touch coordinates, because only differences
					// between frames are used later.
					dicData.pos = touch.position;
					dicData.dir = Vector2.zero;
					dicTouch.Add(dicData.fingerId, dicData);
					touchStationary = true;
				}
			}
			else {
				if (touch.phase == TouchPhase.Moved) {
					touchStationary = false;
				}
				if (dicData != null) {
					// Upward finger motion gives a positive y delta, which raises scrollPos and
					// moves the content up.
					dicData.dir = touch.position - dicData.pos;
					dicData.pos = touch.position;
					scrollPos += dicData.dir.y;
				}
			}
		}
		
		if (dicTouch.Count == 0) {
			// Inertia applies only with no tracked finger. The position advances by 50 times the
			// power per second, and the power shrinks by the fraction deltaTime each frame, about
			// 1.6% at 60 fps.
			scrollPos += scrollPower * Time.deltaTime * 50.0F;
			scrollPower -= scrollPower * Time.deltaTime;
		}
		
		float maxPos;
		// The scroll limit matches the list drawn for the current panel. Album songs use the same
		// 60 times txtRatio cell height as OnGUI case 3. For example, 10 cells of 100 in a 600
		// tall viewport allow scrolling up to 400, and a short list gives 0.
		switch (mPopup) {
		case 2:
			maxPos = Mathf.Max(0.0F, GetListCellHeight() * mAlbums.Length - rectList.height);
			break;
		case 3:
			maxPos = Mathf.Max(0.0F, 60.0F * txtRatio * mAlbumMusics.Length - rectList.height);
			break;
		default:
			maxPos = Mathf.Max(0.0F, GetListCellHeight() * mMusicList.Length - rectList.height);
			break;
		}
		
		scrollPos = Mathf.Clamp(scrollPos, 0.0F, maxPos);
		
		// Exponential easing factor. At 60 fps it moves about 15% of the remaining distance per
		// frame, and any frame of 0.111 s or longer snaps to the target.
		float ratio = Time.deltaTime*9.0F;
		if (ratio > 1.0F) ratio = 1.0F;
		
		Vector3 posCam = mModeSelect ? posCamera : posCamera2;
		Vector3 pos2 = posCam - transform.position;
		transform.position += pos2 * ratio;
		
		// The panel is pushed off screen only on the home view with no popup, or with a popup code
		// above 90.
		float cx = mModeSelect && (mPopup == 0 || mPopup > 90) ? scrWidth : scrWidth - cxListBg;
		float dx = cx - xBase;
		xBase += dx * ratio;
		
		// Decays the carousel offset added by the arrow buttons, which animates the slide to the
		// new coin pack.
		coinOffset -= coinOffset * ratio;
	}
	
	void StartLoadImages() {
		// Both loaders check their own busy flag, so calling this while they run starts no
		// duplicates.
		StartCoroutine(LoadAlbumImages());
		StartCoroutine(LoadImages());
	}
	
	private bool mImageLoading;
	/// <summary>
	/// Downloads at most one missing song image per pass, then rescans from the start, and ends
	/// when a full pass finds nothing to fetch. A pending list or purchase request ends the scan
	/// early, and a later StartLoadImages or FilterList call resumes it.
	/// </summary>
	IEnumerator LoadImages() {
		if (!mImageLoading) {
			mImageLoading = true;
			string url = Global.GetBaseUrl() + "getdata";
			while (true) {
				bool fOk = false;
				for (int i=0; i<mMusicList.Length && !mDownloading; i++) {
					Music music = mMusicList[i];
					// An entry without an image either takes the cached texture or triggers one
					// download.
					if (music.image == null) {
						if (dicImage.ContainsKey(music.musicid)) {
							music.image = dicImage[music.musicid];
						}
						else {
							fOk = true;
							WWWForm form = new WWWForm();
							form.AddField("musicid", music.musicid);
							form.AddField("file", "image");
							WWW www = new WWW(url, form);
							yield return www;
							if (www.error == null) {

								dicImage.Add(music.musicid, www.texture);
								music.image = www.texture;
							}
							else dicImage.Add(music.musicid, null);
							// Restarting after each download means that if FilterList replaces
							// mMusicList during the wait, the new list is scanned on the next
							// pass.
							break;
						}
					}
				}
				if (!fOk) break;
			}
			mImageLoading = false;
		}
	}

	private bool mAlbumImageLoading;
	/// <summary>
	/// Same one-image-per-pass loop as LoadImages, but for album covers, keyed by albumid in
	/// dicAlbumImage.
	/// </summary>
	IEnumerator LoadAlbumImages() {
		if (!mAlbumImageLoading) {
			mAlbumImageLoading = true;
			string url = Global.GetBaseUrl() + "getalbumdata";
			while (true) {
				bool fOk = false;
				for (int i=0; i<mAlbums.Length && !mDownloading; i++) {
					Album album = mAlbums[i];
					if (album.image == null) {
						if (dicAlbumImage.ContainsKey(album.albumid)) {
							album.image = dicAlbumImage[album.albumid];
						}
						else {
							fOk = true;
							WWWForm form = new WWWForm();
							form.AddField("albumid", album.albumid);
							form.AddField("file", "image");
							WWW www = new WWW(url, form);
							yield return www;
							if (www.error == null) {
								dicAlbumImage.Add(album.albumid, www.texture);
								album.image = www.texture;
							}
							else dicAlbumImage.Add(album.albumid, null);
							break;
						}
					}
				}
				if (!fOk) break;
			}
			mAlbumImageLoading = false;
		}
	}

	// 곡 고르기
	void RefreshList() {
		StartCoroutine(ReceiveList());
	}
	/// <summary>
	/// Clears every list, posts lane and mode with login fields, then filters the reply. On error
	/// or an unparsable reply, mMusics stays empty and the list shows no rows.
	/// </summary>
	IEnumerator ReceiveList() {
		if (!mDownloading) {
			mDownloading = true;
			ClearList();
			scrollPower = 0.0F;
			int mode = mMode + 1;
			Debug.Log("ReceiveList: " + Global.mLane + " " + mode);
			WWWForm form = new WWWForm();
			form.AddField("lane", Global.mLane);
			form.AddField("mode", mode);
			Global.GetLoginParam(form);
			string url = Global.GetBaseUrl() + "listmusic";
			WWW www = new WWW(url, form);
			yield return www;
			// Cleared before FilterList starts LoadImages, since that loader stops scanning while
			// this flag is set.
			mDownloading = false;
			if (www.error == null) {
				Result result = JsonReader.Deserialize<Result>(www.text);
				if (result != null) {
					mMusics = result.musics;
				}
			}
			FilterList();
			scrollPos = 0.0F;
			// After returning from a preplay, the detail panel reopens for the song that was just
			// previewed, if it is still in the filtered list.
			if (Global.mPreplay) {
				Global.mPreplay = false;
				foreach (Music music in mMusicList) {
					if (music.musicid == Global.mMusicId) {
						mPopup = 11;
						musicSelected = music;
						musicIdSelected = music.musicid;
						break;
					}
				}
			}
		}
	}

	// 앨범 목록
	void RefreshAlbumList() {
		StartCoroutine(ReceiveAlbumList());
	}
	/// <summary>
	/// Fetches albums for this bundle id and resets the album song list. Images are loaded
	/// afterwards.
	/// </summary>
	IEnumerator ReceiveAlbumList() {
		if (!mDownloading) {
			mDownloading = true;
			
			mAlbums = new Album[] {};
			mAlbumMusics = new AlbumMusic[] {};
			scrollPower = 0.0F;
			Debug.Log("ReceiveAlbumList: ");
			WWWForm form = new WWWForm();
			form.AddField("bid", Global.GetBundleId());
			string url = Global.GetBaseUrl() + "listalbum";
			WWW www = new WWW(url, form);
			yield return www;
			mDownloading = false;
			if (www.error == null) {
				AlbumList result = JsonReader.Deserialize<AlbumList>(www.text);
				if (result != null) {
					mAlbums = result.albums;
				}
			}
			
			StartLoadImages();
			
			scrollPos = 0.0F;
		}
	}

	// 앨범 곡 목록
	void RefreshAlbumMusicList() {
		StartCoroutine(ReceiveAlbumMusicList());
	}
	IEnumerator ReceiveAlbumMusicList() {
		// Needs albumSelected, which the album cell tap sets just before calling
		// RefreshAlbumMusicList.
		if (!mDownloading) {
			mDownloading = true;
			
			mAlbumMusics = new AlbumMusic[] {};
			scrollPower = 0.0F;
			Debug.Log("ReceiveAlbumMusicList: " + albumSelected.albumid);
			WWWForm form = new WWWForm();
			form.AddField("albumid", albumSelected.albumid);
			Global.GetLoginParam(form);
			string url = Global.GetBaseUrl() + "listalbummusic";
			WWW www = new WWW(url, form);
			yield return www;
			mDownloading = false;
			if (www.error == null) {
				AlbumMusicList result = JsonReader.Deserialize<AlbumMusicList>(www.text);
				if (result != null) {
					mAlbumMusics = result.musics;
				}
			}
			
			StartLoadImages();
			
			scrollPos = 0.0F;
		}
	}

	// 곡 필터링
	void FilterList() {
		// Rebuilds mMusicList from mMusics for mCate. Category 0 shares the same array, and a
		// category outside 0 to 2 leaves the list unchanged. It then restarts image loading for
		// the new list.
		List<Music> list = new List<Music>();
		switch (mCate) {
		case 0:
			mMusicList = mMusics;
			break;
		case 1:
			foreach (Music music in mMusics) {
				string key = "play" + music.musicid;
				music.cntPlayed = PlayerPrefs.GetInt(key, 0);
				if (music.cntPlayed > 0) {
					list.Add(music);
				}
			}
			// Most played first. For example, counts of 3, 7 and 1 come out as 7, 3, 1.
			list.Sort(new FavSort());
			mMusicList = list.ToArray();
			break;
		case 2:
			foreach (Music music in mMusics) {
				if (music.cnt > 0) {
					list.Add(music);
				}
			}
			mMusicList = list.ToArray();
			break;
		}
		StartCoroutine(LoadImages());
	}
	
	/// <summary>
	/// On the home view this switches to the list view. Lanes above 1 show the difficulty buttons
	/// first, and fetching waits until one is pressed. Lane 1 fetches at once, and in the list view
	/// this simply refetches.
	/// </summary>
	public void HndlLaneSelect() {
		if (mModeSelect) {
			ChgMode(false);
			if (Global.mLane > 1) {
				mDiffiSelect = true;
				return;
			}
			mDiffiSelect = false;
		}
		RefreshList();
	}
	
	/// <summary>
	/// Arguments are compared in reverse, which gives descending play counts. List.Sort is not
	/// stable, so equal counts have no fixed order.
	/// </summary>
	class FavSort : IComparer<Music> {
		public int Compare(Music a, Music b)
		{
			return(b.cntPlayed.CompareTo(a.cntPlayed));
		}
	}

	/// <summary>
	/// Draws the layout from top to bottom each GUI event. A GUI.Button or Toggle reports a click
	/// only during the event that carries it, so the state changes below happen inside those
	/// checks.
	/// </summary>
	void OnGUI() {
		float x = 0.0F, y = 0.0F, yNext = 0.0F;
		Texture2D tex;
		Vector2 size;
		Rect rect;
		GUI.skin = skin;
				
		// Any popup or the list view shows a back button, disabled while a request, payment or
		// scene load is pending. The bare home view shows the home image and a link button.
		if (!mModeSelect || mPopup > 0) {			
			GUI.enabled = !IsProcessing();
			
			tex = btnBack.normal.background;
			size = new Vector2(tex.width * scrRatio, tex.height * scrRatio);
			rect = new Rect(0, 0, size.x, size.y);
			// button
			if (GUI.Button(rect, string.Empty, btnBack)) {
				HndlBack();
			}
		}
		else {
			tex = texHome;
			size = new Vector2(tex.width * scrRatio, tex.height * scrRatio);
			rect = new Rect(0, 0, size.x, size.y);
			// texture
			GUI.DrawTexture(rect, tex);

			tex = btnFacebook.normal.background;
			size = new Vector2(tex.width * scrRatio, tex.height * scrRatio);
			rect = new Rect(scrWidth - size.x - 12.0F * scrRatio, 12.0F * scrRatio, size.x, size.y);
			if (GUI.Button(rect, string.Empty, btnFacebook)) {
				Iap.OpenURL("http://m.facebook.com/RevolutionTap");
			}
		}

		// The side buttons stack upward from 90% of the screen height in popups or the list view,
		// or from 65% on the home view. Each one is raised by 80% of its height, so neighbours
		// overlap.
		GUI.enabled = !IsPopUp();
		x = 0;
		yNext = scrHeight*((IsPopUp() || !mModeSelect) ? (0.9F) : (0.65F));
		float curScrY = btnsTop[0].normal.background.height * scrRatio;
		for (int i=0; i < btnsTop.Length; i++) {
			GUIStyle btn = btnsTop[i];
			size = new Vector2(btn.normal.background.width * scrRatio, btn.normal.background.height * scrRatio);
			
			yNext -= size.y*0.8F;
			if (GUI.Button(new Rect(x, yNext, size.x, size.y), string.Empty, btn) && CanUi()) {
				PlayUi();
				switch (i) {
				case 0:
					transition = true;
					// The Help scene is reached through the Clear scene, which reads nextScene.
					Clear.nextScene = "Help";
					Application.LoadLevel("Clear");
					break;
				case 1:
					mPopup = 1;
					break;
				}
			}
		}
		// The coin counter label takes 76% of the point texture width, leaving the rest of the
		// image uncovered.
		if (IsPopUp() || !mModeSelect) {
			tex = texPoint;
			size = new Vector2(tex.width * scrRatio, tex.height * scrRatio);
			yNext -= size.y*0.6F;
			rect = new Rect(x, yNext, size.x, size.y);
			GUI.DrawTexture(rect, tex);
			rect.width = size.x*0.76F;
			GUI.Label(rect, Global.mCoin.ToString(), lblCoin);
		}
		
		if (!IsPopUp() && mModeSelect) {
			x = scrWidth;
			yNext = scrHeight * 0.17F;
			yNext += 25.0F * scrRatio;
			for (int i = 0; i < btnLanes.Length; i++) {
				GUIStyle btn = btnLanes[i];
				size = new Vector2(btn.normal.background.width * scrRatio, btn.normal.background.height * scrRatio);
				
				if (GUI.Button(new Rect(x - size.x, yNext, size.x, size.y), string.Empty, btn) && CanUi()) {
					PlayUi();
					// Button index maps to lane index plus 3, with anything up to 3 collapsed to
					// 1. Index 0 gives lane 1, index 1 lane 4, and index 2 lane 5.
					int lane = i + 3;
					if (lane <= 3) lane = 1;
					Global.mLane = lane;
					HndlLaneSelect();
				}
				
				yNext += size.y * 0.73F;
				// Adds an extra gap below the first lane button only.
				if (i == 0) yNext += 47.0F * scrRatio;
			}
			
			yNext += 30.0F * scrRatio;
			Texture2D tex_vibrate = btnVibrate.normal.background;
			Vector2 size_vibrate = new Vector2(tex_vibrate.width * scrRatio, tex_vibrate.height * scrRatio);
			
			Rect rect_vibrate = new Rect(scrWidth - size_vibrate.x - 10 * scrRatio, yNext, size_vibrate.x, size_vibrate.y);
			vibrate = GUI.Toggle(rect_vibrate, vibrate, string.Empty, btnVibrate);
			
			// A change is detected by comparing the toggle result with Global, then persisted.
			// Turning vibration on gives one vibration as feedback.
			if (vibrate != Global.mVibrate) {
				PlayUi();
				Global.mVibrate = vibrate;
				PlayerPrefs.SetInt("vibrate", Global.mVibrate ? 1 : 0);
				if (Global.mVibrate) {
					Handheld.Vibrate();
				}
			}
			
			Texture2D tex_speed = btnSpeedToggle[mSpeed].normal.background;
			Vector2 size_speed = new Vector2(tex_speed.width * scrRatio, tex_speed.height * scrRatio);
			
			Rect rect_speed = new Rect(rect_vibrate.x - size_speed.x - 15 * scrRatio, yNext + 10.0F*scrRatio, size_speed.x, size_speed.y);
			// Each press steps the speed, and SetSpeed wraps step 3 back to 0.
			if (GUI.Button(rect_speed, string.Empty, btnSpeedToggle[mSpeed])) {
				PlayUi();
				SetSpeed(mSpeed + 1);
			}
			Texture2D tex_speedimg = texSpeed;
			Vector2 size_speedimg = new Vector2(tex_speedimg.width * scrRatio, tex_speedimg.height * scrRatio);
			
			Rect rect_speedimg = new Rect(rect_speed.x - size_speedimg.x - 5 * scrRatio, rect_speed.y + 5.0F*scrRatio, size_speedimg.x, size_speedimg.y);
			GUI.DrawTexture(rect_speedimg, tex_speedimg);
			
			yNext = scrHeight * 0.17F;
			Texture2D tex2 = texModeFrame;
			Vector2 size2 = new Vector2(tex2.width * scrRatio, tex2.height * scrRatio);
			
			Rect mode = new Rect(x - size2.x, yNext, size2.x, size2.y);
			GUI.DrawTexture(mode, tex2);
		}

		// Drawn in place of the list panel and enabled even during processing, so the dialog stays
		// usable while mPaying is set. Its text comes from IapDelegate.queryInfoResult.
		if (mTstoreMode > 0) {
			GUI.enabled = true;
			if (mTstoreMode == 1) {
				tex = tstoreBg;
				size = new Vector2(tex.width * scrRatio, tex.height * scrRatio);
				rect = new Rect((scrWidth-size.x)/2, (scrHeight-size.y)/2, size.x, size.y);
				Rect rectBg = rect;
				GUI.DrawTexture(rect, tex);
				
				IapDelegate iapDel = GameObject.Find("Iap").GetComponent<IapDelegate>();
				
				tstoreLabel.normal.textColor = Color.white;
				x = rectBg.x + 174.0F*scrRatio;
				y = rectBg.y + 92.0F*scrRatio;
				GUI.Label(new Rect(x, y, 400.0F, 400.0F), iapDel.queryInfoResult.productname, tstoreLabel);
				
				y = rectBg.y + 141.0F*scrRatio;
				GUI.Label(new Rect(x, y, 400.0F, 400.0F), iapDel.queryInfoResult.useperiod, tstoreLabel);
				
				y = rectBg.y + 191.0F*scrRatio;
				GUI.Label(new Rect(x, y, 400.0F, 400.0F), iapDel.queryInfoResult.price + krwon, tstoreLabel);
				
				y = rectBg.y + 241.0F*scrRatio;
				tstoreLabel.normal.textColor = new Color(1.0F, 0.60784316F, 0);
				GUI.Label(new Rect(x, y, 400.0F, 400.0F), iapDel.queryInfoResult.tstorecash + "P", tstoreLabel);
				// Thousands separators are accepted, so "1,200" parses as 1200.
				int iTcash = System.Int32.Parse(iapDel.queryInfoResult.tstorecash, System.Globalization.NumberStyles.AllowThousands);
				if (iTcash == 0) {
					tstoreTcash = false;
				}
				
				string price = iapDel.queryInfoResult.price + krwon;
				y = rectBg.y + 290.0F*scrRatio;
				int iPrice = System.Int32.Parse(iapDel.queryInfoResult.price, System.Globalization.NumberStyles.AllowThousands);
				if (tstoreTcash) {
					// Cash covers at most the whole price. A price of 3,000 with 1,200 cash shows
					// 1,800, and with 5,000 cash it shows 0.
					int iUse = Mathf.Min(iPrice, iTcash);
					iPrice -= iUse;
					price = string.Format("{0:#,##0}" + krwon, iPrice);
				}
				tstoreLabel.normal.textColor = Color.white;
				GUI.Label(new Rect(x, y, 400.0F, 400.0F), price, tstoreLabel);


				tex = tstoreTcashBtn.normal.background;
				size = new Vector2(tex.width * scrRatio, tex.height * scrRatio);

				x = rectBg.x + 302.0F*scrRatio;
				y = rectBg.y + 230.0F*scrRatio;
				// The cash toggle is disabled when the balance is zero.
				GUI.enabled = iTcash > 0;
				bool tstoreTcash2 = GUI.Toggle(new Rect(x, y, size.x, size.y), tstoreTcash, string.Empty, tstoreTcashBtn);
				if (tstoreTcash != tstoreTcash2) {
					PlayUi();
					tstoreTcash = tstoreTcash2;
				}

				GUI.enabled = true;
			
				x = rectBg.x + 407.0F*scrRatio;
				y = rectBg.y + 281.0F*scrRatio;
				// Button 0 draws four random digits from 0 to 9 and moves to the keypad. Every
				// other button cancels and clears mPaying.
				for (int i=0; i<tstoreBtns.Length; i++) {
					GUIStyle gui = tstoreBtns[i];
					tex = gui.normal.background;
					size = new Vector2(tex.width * scrRatio, tex.height * scrRatio);
					
					rect = new Rect(x, y, size.x, size.y);
					if (GUI.Button(rect, string.Empty, gui)) {
						PlayUi();
						switch (i) {
						case 0: // buy
							tstoreOtp[0] = Random.Range(0, 10);
							tstoreOtp[1] = Random.Range(0, 10);
							tstoreOtp[2] = Random.Range(0, 10);
							tstoreOtp[3] = Random.Range(0, 10);
							tstoreOtpIdx = 0;
							mTstoreMode ++;
							break;
						default: // cancel
							mTstoreMode = 0;
							HndlFinishTransaction(false);
							break;
						}
					}
					x += 147.0F*scrRatio;
				}
			}
			else {
				tex = tstoreOtpBg;
				size = new Vector2(tex.width * scrRatio, tex.height * scrRatio);
				rect = new Rect((scrWidth-size.x)/2, (scrHeight-size.y)/2, size.x, size.y);
				Rect rectBg = rect;
				GUI.DrawTexture(rect, tex);
				
				float baseX;
				x = baseX = rectBg.x + 410.0F*scrRatio;
				y = rectBg.y + 69.0F*scrRatio;
				int cnt = 0;
				// Keypad laid out three per row. Indices 0 to 8 enter digits 1 to 9, index 10
				// enters 0, index 9 does nothing, and index 11 cancels. A wrong digit is ignored
				// without resetting progress.
				for (int i=0; i<tstoreOtpBtns.Length; i++) {
					GUIStyle gui = tstoreOtpBtns[i];
					tex = gui.normal.background;
					size = new Vector2(tex.width * scrRatio, tex.height * scrRatio);
					
					rect = new Rect(x, y, size.x, size.y);
					if (GUI.Button(rect, string.Empty, gui)) {
						PlayUi();
						if (i == 11) {
							mTstoreMode = 0;
							HndlFinishTransaction(false);
						}
						else if (i != 9) {
							int num = (i == 10) ? 0 : i+1;
							if (tstoreOtp[tstoreOtpIdx] == num) {
								tstoreOtpIdx ++;
								// After the fourth correct digit, the dialog closes and the
								// purchase goes to IapDelegate with the cash choice.
								if (tstoreOtpIdx >= 4) {
									mTstoreMode = 0;
									IapDelegate iapDel = GameObject.Find("Iap").GetComponent<IapDelegate>();
									iapDel.tstoreTcash = tstoreTcash;
									iapDel.AddPurchase_ts();
								}
							}
						}
					}
					
					x += size.x;
					cnt ++;
					if (cnt >= 3) {
						cnt = 0;
						y += size.y;
						x = baseX;
					}
				}
				
				x = rectBg.x + 76.0F*scrRatio;
				y = rectBg.y + 221.0F*scrRatio;
				tstoreLabel.alignment = TextAnchor.MiddleCenter;
				// Digits already matched are drawn orange and the rest grey.
				for (int i=0; i<tstoreOtp.Length; i++) {
					if (tstoreOtpIdx > i) {
						tstoreLabel.normal.textColor = new Color(1.0F, 0.60784316F, 0);
					}
					else {
						float val = 0.4F;
						tstoreLabel.normal.textColor = new Color(val, val, val);
					}
					rect = new Rect(x, y, 50.0F*scrRatio, 50.0F*scrRatio);
					GUI.Label(rect, tstoreOtp[i].ToString(), tstoreLabel);
					x += 65.0F*scrRatio;
				}
				// The label style is shared with the product dialog, so its alignment is restored.
				tstoreLabel.alignment = TextAnchor.UpperLeft;
			}
		}
		else {
			x = xBase;
			float xPop = x;
			// The panel background is cut to the screen height and bottom-aligned.
			float cyList = Mathf.Min(scrHeight, cyListBg);
			yNext = scrHeight - cyList;
			rect = new Rect(x, yNext, cxListBg, cyList);
			GUI.DrawTexture(rect, bgList);
			
			Texture2D tex1, tex2;
			Vector2 size1, size2;
			Rect rect1, rect2;
			float xEdge, xMargin, xRank, fFrameSize, fImageSize, fFrameY, fImageY;
			
			GUI.enabled = !IsProcessing();
			switch (mPopup) {
			case 0:
				x += 38.0F * scrRatio;
				xPop = x;
				yNext += 32.0F * scrRatio;
				// The difficulty button index becomes mMode, and the list is fetched only after
				// this choice.
				if (mDiffiSelect) {
					tex = texDiffiTitle;
					size.x = tex.width * scrRatio;
					size.y = tex.height * scrRatio;
					GUI.DrawTexture(new Rect(x, yNext, size.x, size.y), tex);
					
					tex1 = btnModes[0].normal.background;
					size1 = new Vector2(tex1.width * scrRatio, tex1.height * scrRatio);
					
					x = xBase + (cxListBg - size1.x)/2;
					yNext = (scrHeight)/4;
					for (int i=0; i<btnModes.Length; i++) {
						rect = new Rect(x, yNext, size1.x, size1.y);
						if (GUI.Button(rect, string.Empty, btnModes[i])) {
							PlayUi();
							mMode = i;
							mDiffiSelect = false;
							RefreshList();
						}
						yNext += size1.y;
					}
				}
				else {
					for (int i=0; i<btnCates.Length; i++) {
						tex = btnCates[i].normal.background;
						size.x = tex.width * scrRatio;
						size.y = tex.height * scrRatio;
						
						// Toggles act as radio buttons, and a category change is ignored while
						// processing.
						bool on = GUI.Toggle(new Rect(x, yNext, size.x, size.y), i == mCate, string.Empty, btnCates[i]);
						if (!IsProcessing() && (i == mCate) != on) {
							PlayUi();
							mCate = i;
							FilterList();
						}
						
						x += size.x * 0.91F;
						curScrY = size.y;
					}
					
					x = xPop;
					yNext += curScrY + 5.0F;
					
					// The list is aligned to the right edge of the panel.
					x = xBase + cxListBg - cxList;
					yNext += 1;
					rect1 = new Rect(x, yNext, cxList, scrHeight-yNext);
					// rectList is updated only for a non-zero height, so Update keeps the last
					// usable touch area.
					if (rect1.height != 0) {
						rectList = rect1;
					}

					size1 = new Vector2(rect1.width, GetListCellHeight());
					// Content is at least as tall as the viewport. For example, 3 cells of 100 in
					// a 600 tall view still give 600.
					rect2 = new Rect(0, 0, size1.x, Mathf.Max(rect1.height, size1.y * mMusicList.Length));
					
					yNext = 0;
					GUI.BeginScrollView(rect1, new Vector2(0.0F, scrollPos), rect2);
					xEdge = 5.0F;
					xMargin = xEdge * 2 * txtRatio;
					
					// score rect
					xRank = 155.0F * scrRatio;
					
					// image rect
					fFrameSize = texFrames[0].width * txtRatio;
					fImageSize = fFrameSize - 8.0F * txtRatio;
					fFrameY = (size1.y - fFrameSize) * 0.5F;
					fImageY = (size1.y - fImageSize) * 0.5F;
					
					foreach (Music music in mMusicList) {
						GUI.BeginGroup(new Rect(0, yNext, size1.x, size1.y));
						
						// Frame and detail button style: 2 when owned, 1 when free, 0 when paid
						// and not owned.
						int idxFrame = (music.cnt > 0) ? 2 : ((music.fee == 0) ? 1 : 0);
						tex1 = btnDetails[idxFrame].normal.background;
						size = new Vector2(tex1.width * scrRatio, tex1.height * scrRatio);
						if (GUI.Button(new Rect(size1.x - size.x - xMargin*2, size1.y - size.y - xMargin, size.x, size.y), string.Empty, btnDetails[idxFrame])) {
							PlayUi();
							mPopup = 11;
							musicSelected = music;
							musicIdSelected = music.musicid;
						}
						// The rank badge shows only for a played song whose rank fits texRanks.
						if (music.score > 0 && music.rank < texRanks.Length) {
							Texture2D texRank = texRanks[music.rank];
							Vector2 sizeRank = new Vector2(texRank.width * txtRatio, texRank.height * txtRatio);
							GUI.DrawTexture(new Rect(size1.x - xRank - sizeRank.x, (size1.y - xMargin - sizeRank.y), sizeRank.x, sizeRank.y), texRank);
						}
						// The whole cell acts as a button. The song last played gets the
						// highlighted style, and drags are ignored through touchStationary.
						if (GUI.Button(new Rect(0, 0, size1.x, size1.y), string.Empty, music.musicid == Global.mMusicId ? btnListOn : btnList) && !IsProcessing() && touchStationary) {
							PlayUi();
							mPopup = 11;
							musicSelected = music;
							musicIdSelected = music.musicid;
						}
						
						if (music.image != null) {
							GUI.DrawTexture(new Rect(4.0F * txtRatio, fImageY, fImageSize, fImageSize), music.image);
						}
						else
							GUI.DrawTexture(new Rect(4.0F * txtRatio, fImageY, fImageSize, fImageSize), texLoading);
						
						tex2 = texFrames[idxFrame];
						GUI.DrawTexture(new Rect(0, fFrameY, fFrameSize, fFrameSize), tex2);
						
						y = 8.0F * txtRatio;
						GUI.Label(new Rect(size1.y + xEdge, y, size1.x, size1.y), music.title, label2);
						
						y = 8.0F * txtRatio + 34.0F * txtRatio;
						GUI.Label(new Rect(size1.y + xEdge, y, size1.x, size1.y), music.artist, label3);
						
						string str_star = string.Empty;
						// The difficulty level is shown as that many asterisks.
						for (int j = 0; j < music.lvl; j++) {
							str_star += '*';
						}
						
						y = 66.0F * txtRatio;
						GUI.Label(new Rect(size1.y + xEdge, y, size1.x, size1.y), str_star, labelStar);
						
						GUI.EndGroup();
						yNext += size1.y;
					}
					
					GUI.EndScrollView();
				}
				break;
			
			case 1:
			case 2:
			case 3:
				// The user id is printed near the bottom of the screen in every shop panel.
				rect = new Rect(15.0F*scrRatio, scrHeight-30.0F, 400.0F, 20.0F);
				GUI.Label(rect, "USERID_" + Global.mUserId, label3);

			
				float xCenter = x + cxListBg/2;

				x += 38.0F * scrRatio;
				xPop = x;
				yNext += 32.0F * scrRatio;
				
				for (int i=0; i<btnShops.Length; i++) {
					tex = btnShops[i].normal.background;
					size.x = tex.width * scrRatio;
					size.y = tex.height * scrRatio;
					
					// The coin tab is on only for panel 1, and the album tab for panels 2 and 3.
					// Clicking the album tab from panel 3 does not refetch, because the mPopup < 2
					// check fails.
					bool on = GUI.Toggle(new Rect(x, yNext, size.x, size.y), (mPopup == 1) == (i == 0), string.Empty, btnShops[i]);
					if (((mPopup == 1) == (i == 0)) != on) {
						PlayUi();
						switch (i) {
						case 0: // coin
							mPopup = 1;
							break;
						case 1: // album
							if (mPopup < 2) {
								mPopup = 2;
								RefreshAlbumList();
							}
							break;
						}
					}
					
					x += size.x * 0.91F;
					curScrY = size.y;
				}
				
				x = xPop + 12.0F * scrRatio;
				yNext += curScrY;
				switch (mPopup) {
				case 1:
					yNext += 35.0F * scrRatio;
					
					tex = texCoin;
					size.x = tex.width * scrRatio;
					size.y = tex.height * scrRatio;
					rect = new Rect(xCenter - size.x/2, yNext, size.x, size.y);
					GUI.DrawTexture(rect, tex);
					
					yNext += 125.0F * scrRatio;
					
					Texture2D tex_coins = texCoinsToUse[idxCoin];
					float coinWidth = size.x = tex_coins.width * scrRatio;
					size.y = tex_coins.height * scrRatio;
					rect = new Rect(xCenter - size.x/2, yNext, size.x, size.y);
					// The view is offset by the selected pack index times the texture width, plus
					// coinOffset. An arrow press moves idxCoin and adds the opposite offset, so
					// the view starts where it was and Update slides it over.
					GUI.BeginScrollView(rect, new Vector2(idxCoin*size.x+coinOffset, 0), new Rect(0,0,size.x*texCoinsToUse.Length,size.y));
					for (int i=0; i<texCoinsToUse.Length; i++) {
						GUI.DrawTexture(new Rect(i*size.x, 0, size.x, size.y), texCoinsToUse[i]);
					}
					GUI.EndScrollView();
					
					yNext += 5.0F * scrRatio;
					
					tex = btnLeft.normal.background;
					size.x = tex.width * scrRatio;
					size.y = tex.height * scrRatio;
					rect = new Rect(xCenter - 130.0F*scrRatio - size.x, yNext, size.x, size.y);
					// Each arrow is drawn only when there is a pack in that direction.
					if (idxCoin > 0 && GUI.Button(rect, string.Empty, btnLeft)) {
						PlayUi();
						idxCoin--;
						coinOffset += coinWidth;
					}
					
					tex = btnRight.normal.background;
					size.x = tex.width * scrRatio;
					size.y = tex.height * scrRatio;
					rect = new Rect(xCenter + 130.0F*scrRatio, yNext, size.x, size.y);
					if (idxCoin < texCoinsToUse.Length-1 && GUI.Button(rect, string.Empty, btnRight)) {
						PlayUi();
						idxCoin++;
						coinOffset -= coinWidth;
					}

					yNext += 95.0F * scrRatio;
					
					tex = btnBuy.normal.background;
					size.x = tex.width * scrRatio;
					size.y = tex.height * scrRatio;
					rect = new Rect(xCenter - size.x/2, yNext, size.x, size.y);
					if (GUI.Button(rect, string.Empty, btnBuy)) {
						PlayUi();
						mPaying = true;
						string point = null, coin = null;
						int pay = 0, iPrice = 0;
						// Maps the carousel index to product suffixes, coins credited (pay) and
						// price charged (iPrice). For example, index 3 credits 10000 coins for
						// 9000, and index 4 credits 30000 for 25000.
						switch (idxCoin) {
						case 0: point = "point1"; coin = "coin1"; pay = 1000; iPrice = 1000; break;
						case 1: point = "point3"; coin = "coin3"; pay = 3000; iPrice = 3000; break;
						case 2: point = "point5"; coin = "coin5"; pay = 5000; iPrice = 5000; break;
						case 3: point = "point9"; coin = "coin10"; pay = 10000; iPrice = 9000; break;
						case 4: point = "point25"; coin = "coin30"; pay = 30000; iPrice = 25000; break;
						}
						
						IapDelegate iapDel = GameObject.Find("Iap").GetComponent<IapDelegate>();
						iapDel.coinToBuy = pay; 
						iapDel.price = iPrice;
						iapDel.phase = 0;
						
						// On iPhone the product id is the bundle id plus the point suffix. On
						// Android the playIap path buys by coin suffix and clears mPaying at once,
						// while the other path charges iPrice and waits for HndlFinishTransaction.
						if (Application.platform == RuntimePlatform.IPhonePlayer) {
							string productId = Global.GetBundleId() + "." + point;
							
							Iap.AddPayment(productId, 1, pay);
							
						}
						else if (Application.platform == RuntimePlatform.Android) {
							if (playIap) {
								IapDroid.PlayAddPayment(coin);
								mPaying = false;
							}
							else {
								IapDroid.AddPayment(iPrice);
							}
						}
					}
					break;
					
				case 2:
					x = xBase + cxListBg - cxList;
					yNext += 6;
					
					rect1 = new Rect(x, yNext, cxList, scrHeight-yNext);
					if (rect1.height != 0) {
						rectList = rect1;
					}
					size1 = new Vector2(rect1.width, GetListCellHeight());
					rect2 = new Rect(0, 0, size1.x, Mathf.Max(rect1.height, size1.y * mAlbums.Length));
					
					yNext = 0;
					GUI.BeginScrollView(rect1, new Vector2(0.0F, scrollPos), rect2);
					xEdge = 5.0F;
					xMargin = xEdge * 2 * txtRatio;
					
					// score rect
					xRank = 155.0F * scrRatio;
					
					// image rect
					fFrameSize = texFrames[0].width * txtRatio;
					fImageSize = fFrameSize - 8.0F * txtRatio;
					fFrameY = (size1.y - fFrameSize) * 0.5F;
					fImageY = (size1.y - fImageSize) * 0.5F;
					
					foreach (Album album in mAlbums) {
						GUI.BeginGroup(new Rect(0, yNext, size1.x, size1.y));
						
						// label3 is a shared style, so the coin colour is applied for the price
						// only and white restored.
						label3.normal.textColor = lblCoin.normal.textColor;
						GUI.Label(new Rect(size1.x*0.8F, size1.y-40.0F * txtRatio, 400.0F, 400.0F), album.newprice + "P", label3);
						label3.normal.textColor = Color.white;
						
						// The tap sound plays on any click, but the album opens only when idle and
						// the touch did not drag.
						if (GUI.Button(new Rect(0, 0, size1.x, size1.y), string.Empty, btnList)) {
							PlayUi();
							if (!IsProcessing() && touchStationary) {
								mPopup = 3;
								albumSelected = album;
								RefreshAlbumMusicList();
							}
						}
						
						if (album.image != null) {
							GUI.DrawTexture(new Rect(4.0F * txtRatio, fImageY, fImageSize, fImageSize), album.image);
						}
						else
							GUI.DrawTexture(new Rect(4.0F * txtRatio, fImageY, fImageSize, fImageSize), texLoading);
						
						tex2 = texFrames[0];
						GUI.DrawTexture(new Rect(0, fFrameY, fFrameSize, fFrameSize), tex2);
						
						y = 8.0F * txtRatio;
						GUI.Label(new Rect(size1.y + xEdge, y, size1.x, size1.y), album.title, label2);
						
						y = 8.0F * txtRatio + 34.0F * txtRatio;
						GUI.Label(new Rect(size1.y + xEdge, y, size1.x, size1.y), album.artist, label3);
						
						y = 66.0F * txtRatio;
						GUI.Label(new Rect(size1.y + xEdge, y, size1.x, size1.y), album.msg, labelStar);
						
						GUI.EndGroup();
						yNext += size1.y;
					}
					
					GUI.EndScrollView();
					break;
				case 3:
					yNext += 35.0F * scrRatio;
					
					// Shows the album cover, a scrolling song list, price lines, and either a buy
					// button or the purchased label.
					tex = albumSelected.image != null ? albumSelected.image : texLoading;
					size.x = 180.0F*scrRatio;
					size.y = 180.0F*scrRatio;
					if (tex != null) {
						GUI.DrawTexture(new Rect(x, yNext, size.x, size.y), tex);
					}
					
					xPop = x;
					curScrY = yNext + size.y + 10.0F * scrRatio;
					x = x + size.x + 10.0F * scrRatio;
					
					rect1 = new Rect(x, yNext, cxList-180.0F*scrRatio, size.y);
					if (rect1.height != 0) {
						rectList = rect1;
					}
					size1.x = rect1.width;
					size1.y = 60.0F * txtRatio;
					rect2 = new Rect(0, 0, size1.x, Mathf.Max(rect1.height, size1.y * mAlbumMusics.Length));
					
					yNext = 0;
					GUI.BeginScrollView(rect1, new Vector2(0.0F, scrollPos), rect2);
					// Stays true unless a listed song has cnt 0. With an empty list, neither the
					// buy button nor the purchased label is drawn.
					bool purchased = true;
					foreach (AlbumMusic music in mAlbumMusics) {
						GUI.BeginGroup(new Rect(0, yNext, size1.x, size1.y));
						
						y = 0;
						GUI.Label(new Rect(0, y, size1.x, size1.y), music.title, label2);
						
						y += 30.0F * txtRatio;
						GUI.Label(new Rect(0, y, size1.x, size1.y), music.artist, label3);
						
						GUI.EndGroup();
						if (music.cnt == 0) {
							purchased = false;
						}
						yNext += size1.y;
					}
					
					GUI.EndScrollView();
					
					yNext = curScrY + 10.0F * scrRatio;
					GUI.Label(new Rect(x, yNext, 500.0F, size1.y), "Premium Ticket Collection", label3);
					yNext += 26.0F * txtRatio;
					GUI.Label(new Rect(x, yNext, 500.0F, size1.y), "Original Price", label3);
					label2.normal.textColor = Color.gray;
					GUI.Label(new Rect(x + 120.0F*txtRatio, yNext-5.0F*txtRatio, 500.0F, size1.y), string.Format("{0:#,##0}P", albumSelected.price), label2);
					yNext += 26.0F * txtRatio;
					GUI.Label(new Rect(x, yNext, 500.0F, size1.y), "SPECIAL Price", label3);
					label2.normal.textColor = lblCoin.normal.textColor;
					GUI.Label(new Rect(x + 120.0F*txtRatio, yNext-5.0F*txtRatio, 500.0F, size1.y), string.Format("{0:#,##0}P", albumSelected.newprice), label2);
					label2.normal.textColor = Color.white;
					yNext += 25.0F * txtRatio;
					// Discount as a whole percentage. A price of 1000 with a newprice of 700 gives
					// 30, and a price of 0 gives 0 instead of dividing by zero.
					float sale = albumSelected.price == 0 ? 0.0F : (1.0F - (float)albumSelected.newprice / albumSelected.price) * 100;
					GUI.Label(new Rect(x + 120.0F*txtRatio, yNext, 500.0F, size1.y), string.Format("({0}% Sale)", (int)sale), label3);
					
					x += 120.0F * scrRatio;
					yNext += 35.0F * txtRatio;
					
					tex = btnBuy.normal.background;
					size.x = tex.width * scrRatio;
					size.y = tex.height * scrRatio;
					if (purchased) {
						if (mAlbumMusics.Length > 0) {
							label2.normal.textColor = lblCoin.normal.textColor;
							GUI.Label(new Rect(x, yNext, 400.0F, size.y), "Purchased", label2);
							label2.normal.textColor = Color.white;
						}
					}
					else if (GUI.Button(new Rect(x, yNext, size.x, size.y), string.Empty, btnBuy)) {
						PlayUi();
						// Without enough coins, the coin shop tab opens instead.
						if (Global.mCoin >= albumSelected.newprice) {
							StartCoroutine(BuyAlbum(albumSelected));
						}
						else {
							mPopup = 1;
						}
					}
					
					x = xPop;
					yNext = curScrY;
					
					GUI.Label(new Rect(x + 5.0F * scrRatio, yNext, 500.0F, 400.0F), string.Format("{0} songs", mAlbumMusics.Length), label3);
					break;
				}
				break;
			
			case 11:
				x += 38.0F * scrRatio;
				xPop = x;
				yNext += 32.0F * scrRatio;

				for (int i=0; i<btnSpeed.Length; i++) {
					tex = btnSpeed[i].normal.background;
					size.x = tex.width * scrRatio;
					size.y = tex.height * scrRatio;
					
					// Picking a toggle selects that speed step directly.
					bool on = GUI.Toggle(new Rect(x, yNext, size.x, size.y), i == mSpeed, string.Empty, btnSpeed[i]);
					if (i == mSpeed != on) {
						PlayUi();
						SetSpeed(i);
					}
					
					x += size.x * 0.88F;
					curScrY = size.y;
				}
				
				x = xPop + 12.0F * scrRatio;
				yNext += curScrY;
				float yOffset = 15.0F * scrRatio;
				yNext += size.y + yOffset;

				// The cover falls back to the loading texture until LoadImages fills the image.
				tex2 = musicSelected.image != null ? musicSelected.image : texLoading;
				size.x = 180.0F*scrRatio;
				size.y = 180.0F*scrRatio;
				if (tex2 != null) {
					GUI.DrawTexture(new Rect(x, yNext, size.x, size.y), tex2);
				}
				
				x += size.x + 10.0F * scrRatio;
				xPop = x;
				
				GUI.Label(new Rect(x, yNext, 500.0F, size.y), musicSelected.title, label2);
				GUI.Label(new Rect(x, yNext + 35.0F * txtRatio, 500.0F, size.y), musicSelected.artist, label3);
				
				GUIContent guiLabel;
				// Three cases: an unowned paid song offers a preplay, a per-play fee and a ticket
				// purchase, a free song offers play only, and an owned song shows its ticket count
				// and play.
				if (musicSelected.cnt == 0 && musicSelected.fee > 0) {
					yNext += 60.0F * scrRatio;
					tex2 = btnPreplay.normal.background;
					size2 = new Vector2(tex2.width * scrRatio, tex2.height * scrRatio);
					if (GUI.Button(new Rect(x + 140.0F * scrRatio, yNext, size2.x, size2.y), string.Empty, btnPreplay)) {
						PlayUi();
						PlayGame(musicSelected, true);
					}
					yNext += size2.y;
					yNext += 10.0F * scrRatio;
					
					// The price line is built from separate labels laid out by CalcSize, so value
					// and text can use different styles.
					string strPrice = string.Format("{0}p", musicSelected.fee);
					guiLabel = new GUIContent(strPrice);
					size = lblValue.CalcSize(guiLabel);
					GUI.Label(new Rect(x, yNext, size.x, size.y), guiLabel, lblValue);
					x += size.x;
					guiLabel = new GUIContent(" for");
					size = label2.CalcSize(guiLabel);
					GUI.Label(new Rect(x, yNext, size.x, size.y), guiLabel, label2);
					x += size.x;
					guiLabel = new GUIContent(" 1");
					size = lblValue.CalcSize(guiLabel);
					GUI.Label(new Rect(x, yNext, size.x, size.y), guiLabel, lblValue);
					x += size.x;
					GUI.Label(new Rect(x, yNext, 200.0F, 100.0F), " Play", label2);
					x = xPop;
					
					yNext += size.y;
					tex2 = btnPlay.normal.background;
					size2 = new Vector2(tex2.width * scrRatio, tex2.height * scrRatio);
					if (GUI.Button(new Rect(x + 140.0F * scrRatio, yNext, size2.x, size2.y), string.Empty, btnPlay)) {
						PlayUi();
						PlayGame(musicSelected);
					}
					
					yNext += 70.0F * scrRatio;
					guiLabel = new GUIContent("Premium Ticket");
					size = label3.CalcSize(guiLabel);
					GUI.Label(new Rect(x, yNext, size.x, 100.0F), "Premium Ticket", label3);
					yNext += size.y;

					strPrice = string.Format("{0}p", musicSelected.price);
					guiLabel = new GUIContent(strPrice);
					size = lblValue.CalcSize(guiLabel);
					GUI.Label(new Rect(x, yNext, size.x, size.y), guiLabel, lblValue);
					x += size.x;
					guiLabel = new GUIContent(" for");
					size = label2.CalcSize(guiLabel);
					GUI.Label(new Rect(x, yNext, size.x, size.y), guiLabel, label2);
					x += size.x;
					guiLabel = new GUIContent(" 9,999");
					size = lblValue.CalcSize(guiLabel);
					GUI.Label(new Rect(x, yNext, size.x, size.y), guiLabel, lblValue);
					x += size.x;
					GUI.Label(new Rect(x, yNext, 200.0F, 100.0F), " Play", label2);
					x = xPop;
					
					yNext += size.y;
					tex2 = btnBuy.normal.background;
					size2 = new Vector2(tex2.width * scrRatio, tex2.height * scrRatio);
					if (GUI.Button(new Rect(x + 140.0F * scrRatio, yNext, size2.x, size2.y), string.Empty, btnBuy)) {
						PlayUi();
						
						// Buying needs the full ticket price in coins. Otherwise the coin shop
						// opens.
						if (Global.mCoin >= musicSelected.price) {
							StartCoroutine(BuyMusic(musicSelected));
						}
						else {
							mPopup = 1;
						}
					}
				}
				else if (musicSelected.fee == 0) {
					yNext += 140.0F * scrRatio;
					guiLabel = new GUIContent("FREE");
					size = lblValue.CalcSize(guiLabel);
					GUI.Label(new Rect(x, yNext, size.x, size.y), guiLabel, lblValue);
					yNext += size.y;
					tex2 = btnPlay.normal.background;
					size2 = new Vector2(tex2.width * scrRatio, tex2.height * scrRatio);
					if (GUI.Button(new Rect(x + 140.0F * scrRatio, yNext, size2.x, size2.y), string.Empty, btnPlay)) {
						PlayUi();
						PlayGame(musicSelected);
					}
				}
				else {
					yNext += 140.0F * scrRatio;
					guiLabel = new GUIContent("Premium Ticket");
					size = label3.CalcSize(guiLabel);
					GUI.Label(new Rect(x, yNext, size.x, 100.0F), "Premium Ticket", label3);
					yNext += size.y;
					
					// Group separators apply, so a cnt of 9999 shows as "9,999".
					string pCnt = string.Format("{0:#,#}", musicSelected.cnt);
					guiLabel = new GUIContent(pCnt);
					size = lblValue.CalcSize(guiLabel);
					GUI.Label(new Rect(x, yNext, size.x, size.y), guiLabel, lblValue);
					yNext += size.y;
					tex2 = btnBuy.normal.background;
					size2 = new Vector2(tex2.width * scrRatio, tex2.height * scrRatio);
					if (GUI.Button(new Rect(x + 140.0F * scrRatio, yNext, size2.x, size2.y), string.Empty, btnPlay)) {
						PlayUi();
						PlayGame(musicSelected);
					}
				}
				break;
			}
			
			// The loading overlay is drawn over the panel while a request, payment or scene load
			// is pending.
			if (IsProcessing()) {
				DisplayLoading();
			}
		}
	}
	
	public bool IsPopUp() {
		return mPopup > 0;
	}
	
	public bool CanUi() {
		// Side and lane buttons need no popup and no pending work.
		return !IsPopUp() && !IsProcessing() && !transition;
	}
	
	public bool IsProcessing() {
		return mDownloading || mPaying || transition;
	}
	
	void PlayGame(Music music, bool preplay = false) {
		// Playing an unowned song with its per-play fee needs enough coins, or the coin shop
		// opens. Preplay and owned songs skip this check.
		if (!preplay && music.cnt == 0 && music.fee > Global.mCoin) {
			mPopup = 1;
			return;
		}
		// Copies the selection into Global for the loading and play scenes. Returning then
		// restores mode and category, and the preplay flag reopens this song's detail panel.
		Global.mPreplay = preplay;
		Global.mMusicId = music.musicid;
		Global.mBgImage = null;
		Global.mMode = mMode + 1;
		Global.mCate = mCate;
		Global.bestScore = music.score;
		Global.mAlbumImage = music.image;
		Global.mTitle = music.title;
		Global.mArtist = music.artist;
		Global.mDiff = music.lvl;
		MusicLoading.playScene = true;
		// Setting transition makes IsProcessing block input until the new scene replaces this one.
		transition = true;
		Application.LoadLevel("MusicLoading");
	}
	
	void ClearList () {
		mMusicList = new Music[] {};
		mMusics = new Music[] {};
		mAlbums = new Album[] {};
		mAlbumMusics = new AlbumMusic[] {};
	}
	
	float GetListCellHeight() {
		// This cell height is shared by the Update scroll limit and the OnGUI layout, so both stay
		// in step.
		return btnList.normal.background.height * txtRatio;
	}
	
	/// <summary>
	/// Posts the purchase with login fields. On an accepted reply, the coin balance is replaced and
	/// cnt is set to 9999, which marks the song owned and changes its frame. A failed or rejected
	/// reply leaves everything unchanged.
	/// </summary>
	IEnumerator BuyMusic(Music music) {
		Debug.Log("BuyMusic");
		if (!mDownloading) {
			mDownloading = true;
			WWWForm form = new WWWForm();
			form.AddField("musicid", music.musicid);
			Global.GetLoginParam(form);
			string url = Global.GetBaseUrl() + "buymusic";
			WWW www = new WWW(url, form);
			yield return www;
			Debug.Log(www.text);
			if (www.error == null) {
				BuymusicResult result = JsonReader.Deserialize<BuymusicResult>(www.text);
				if (result != null && result.result) {
					Global.mCoin = result.coin;
					music.cnt = 9999;
				}
			}
			mDownloading = false;
		}
	}
	
	/// <summary>
	/// After an accepted reply, every album song and each matching entry in mMusics is marked owned
	/// with cnt 9999, so the song list reflects the purchase without a refetch.
	/// </summary>
	IEnumerator BuyAlbum(Album album) {
		Debug.Log("BuyAlbum");
		if (!mDownloading) {
			mDownloading = true;
			WWWForm form = new WWWForm();
			form.AddField("albumid", album.albumid);
			Global.GetLoginParam(form);
			string url = Global.GetBaseUrl() + "buyalbum";
			WWW www = new WWW(url, form);
			yield return www;
			Debug.Log(www.text);
			mDownloading = false;
			if (www.error == null) {
				BuymusicResult result = JsonReader.Deserialize<BuymusicResult>(www.text);
				if (result != null && result.result) {
					Global.mCoin = result.coin;
					foreach (AlbumMusic music in mAlbumMusics) {
						music.cnt = 9999;
						foreach (Music music2 in mMusics) {
							if (music2.musicid == music.musicid) {
								music2.cnt = 9999;
							}
						}
					}
				}
			}
		}
	}
	
	public void HndlFinishTransaction(bool result) {
		// Only clears mPaying, whatever the result, which re-enables the UI.
		mPaying = false;
	}
	
	public void HndlBack() {
		// Back is ignored while a request, payment or scene load is pending.
		if (IsProcessing()) return;
		PlayUiBack();
		if (mPopup > 0) {
			// Panel 3 steps back to the album list, which is still loaded. Every other popup
			// returns straight to panel 0.
			if (mPopup != 3) {
				mPopup = 0;
			}
			else mPopup --;
		}
		else if (!mModeSelect) {
			ChgMode(true);
		}
	}
	
	/// <summary>
	/// Going back to the home view resets the lane to 1, notifying charSelect only when the lane
	/// changes. It also clears the lists, so entering again refetches. The caption texture switches
	/// between index 0 for home and 1 for the list view.
	/// </summary>
	void ChgMode(bool modeSelect) {
		mModeSelect = modeSelect;
		if (mModeSelect) {
			if (Global.mLane != 1) {
				Global.mLane = 1;
				charSelect.HndlSelect();
			}
			ClearList();
		}
		caption.texture = texsCaption[mModeSelect ? 0 : 1];
	}
	
	void SetSpeed(int speed) {
		// Steps past 3 wrap to 0. The rate is saved so Start can restore the nearest step later.
		if (speed >= 4) speed = 0;
		mSpeed = speed;
		switch (mSpeed) {
		case 0: Global.mSpeedRate = 1.0F; break;
		case 1: Global.mSpeedRate = 1.5F; break;
		case 2: Global.mSpeedRate = 2.0F; break;
		case 3: Global.mSpeedRate = 3.0F; break;
		}
		PlayerPrefs.SetFloat("speed", Global.mSpeedRate);
	}
}
