/*
 * Holds static state shared across scenes: login and coin data, the current song, lane, mode and
 * speed, and per-play results. Helpers build file paths, server URLs and login form fields. Scores
 * persist in score.sav under the persistent data path as a Hashtable of ScoreData keyed by mode
 * id. ReadScore limits deserialization to the few types that graph needs, through ScoreBinder.
 * Bundle and device ids are fetched from Iap on first use and cached.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

// 수정금지(게임엔진에서 직접 사용)
public class Global {
    public const string mUrlBaseKr = "https://kr.rhythm.example:8443/RtApp/";
    public const string mUrlBaseUs = "https://us.rhythm.example:8443/";

    // Server
    public static bool mLogin = false;
    public static int mCoin = 0;
    public static long mUserId = 0;

	public static Texture2D mBgImage;
	public static int mMusicId = 0;

    public static int mLane = 1, mMode = 1, mCate = 0;
    public static float mSpeedRate = 1.0f;
	public static AudioClip mAudioClip;
	public static string[] mNotes;
	public static Texture2D mAlbumImage;
	public static string mTitle, mArtist;
	public static int mDiff;

	public static int score, bestScore;
	public static bool isFever, isCleared;
    public static bool mPreplay = false;
    public static bool mVibrate = true;
    /// <summary>
    /// Three hit-count buckets, zeroed by ResetStats.
    /// </summary>
    public static int[] hitCounts = new int[3];

    public static int stageIdx = 1;

	/// <summary>
	/// Relative folder per song id; for example, 12 gives "Music/12/".
	/// </summary>
	public static string GetMusicPath(int musicId) {
		return string.Format("Music/{0}/", musicId);
	}
	
	/// <summary>
	/// Clears per-play results only; bestScore and the selection fields are left as they are.
	/// </summary>
	public static void ResetStats() {
		isCleared = false;
		isFever = false;
        score = 0;
        for (int i=0; i<hitCounts.Length; i++) {
            hitCounts[i] = 0;
        }
	}

    private static string mBid = null;
    private static string mUdid = null;

    [Serializable]
    public class ScoreData : ISerializable {
        public int modeId;
        public int maxScore;
        /// <summary>
        /// New records start with rank 100 until a value is assigned.
        /// </summary>
        public byte rank = 100;

        public ScoreData() {
        }

        /// <summary>
        /// Deserialization constructor; the names read here must match those written in
        /// GetObjectData, or reading throws.
        /// </summary>
        public ScoreData(SerializationInfo info, StreamingContext ctxt) {
            modeId = info.GetInt32("modeId");
            maxScore = info.GetInt32("maxScore");
            rank = info.GetByte("rank");
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("modeId", modeId);
            info.AddValue("maxScore", maxScore);
            info.AddValue("rank", rank);
        }
    }

    /// <summary>
    /// Any type name outside the four listed throws, and ReadScore's catch then turns the file into
    /// an empty score table.
    /// </summary>
    private sealed class ScoreBinder : SerializationBinder {
        public override Type BindToType(string assemblyName, string typeName) {
            if (typeName == typeof(Hashtable).FullName) {
                return typeof(Hashtable);
            }
            if (typeName == typeof(ScoreData).FullName) {
                return typeof(ScoreData);
            }
            if (typeName == typeof(object[]).FullName) {
                return typeof(object[]);
            }
            if (typeName == typeof(IComparer).FullName) {
                return typeof(IComparer);
            }
            throw new SerializationException("Unexpected type in score data: " + typeName);
        }
    }

    public static void WriteScore(Dictionary<int, ScoreData> dicIn) {
        string path = Application.persistentDataPath + "/score.sav";

        Hashtable ht = new Hashtable();
        foreach (ScoreData data in dicIn.Values) {
            // Keys come from each value's modeId, not from the dictionary key; two values with the
            // same modeId make Add throw, and this call sits outside the try.
            ht.Add(data.modeId, data);
        }

        try {
            // Any I/O or serialization error below is caught and discarded, so a failed save goes
            // unreported.
            using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read)) {
                BinaryFormatter bin = new BinaryFormatter();
                bin.Serialize(fs, ht);
            }
        } catch (Exception e) {
        }
    }

    public static void ReadScore(out Dictionary<int, ScoreData> dicOut) {
        string path = Application.persistentDataPath + "/score.sav";
        Hashtable ht = null;

        try {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                BinaryFormatter bin = new BinaryFormatter();
                bin.Binder = new ScoreBinder();
                ht = (Hashtable)bin.Deserialize(fs);
            }
        } catch (Exception e) {
        }

        // A dictionary is always returned; a missing or unreadable file yields an empty one.
        dicOut = new Dictionary<int, ScoreData>();
        if (ht != null) {
            foreach (ScoreData data in ht.Values) {
                dicOut.Add(data.modeId, data);
            }
        }
    }

    public static string GetModeStr() {
        string laneStr;
        if (mLane == 1) {
            laneStr = "R";
        } else {
            laneStr = "B";
        }

        string modeStr;
        switch (mMode) {
            case 1:
                modeStr = "EZ";
                break;
            case 3:
                modeStr = "HD";
                break;
            default:
                modeStr = "NM";
                break;
        }

        // Lane 1 reports EZ whatever mMode is, so lane 1 always gives "REZ", while lane 2 with
        // mode 3 gives "BHD".
        if (mLane == 1) {
            modeStr = "EZ";
        }

        return laneStr + modeStr;
    }

    public static int GetModeId() {
        return CalcModeId(mMusicId, mLane, mMode);
    }
    /// <summary>
    /// Packs the ids into one int: musicId in the low 16 bits, lane in bits 16-23, mode from bit
    /// 24. For example, music 5, lane 2, mode 3 gives 5 | 0x20000 | 0x3000000 = 50462725. musicId
    /// must stay below 65536 and lane below 256, or the fields overlap.
    /// </summary>
    public static int CalcModeId(int musicId, int lane, int mode) {
        return musicId | (lane << 16) | (mode << 24);
    }

    public static string GetBundleId() {
        if (mBid == null) {
            mBid = Iap.GetBundleId();
        }

        return mBid;
    }

    public static string GetUdid() {
        if (mUdid == null) {
            mUdid = Iap.GetUdid();
        }

        return mUdid;
    }

    public static void GetLoginParam(WWWForm form) {
        form.AddField("ukey", GetUdid());
        form.AddField("bid", GetBundleId());

        // 디바이스 유형 코드(1:아이포드, 2:안드로이드, 9:웹 상세 목록은 guide 문서 참조)
        int devType = 2;
        // Platforms other than iPhone and Android keep the default code 2.
        switch (Application.platform) {
            case RuntimePlatform.IPhonePlayer:
                devType = 1;
                break;
            case RuntimePlatform.Android:
                devType = 2;
                break;
        }
        form.AddField("utype", devType);
    }

    /// <summary>
    /// 곡 이미지 받는 경로
    /// </summary>
    public static string GetMusicPath() {
        // Unlike GetMusicPath(int), this returns an absolute folder inside the temporary cache.
        return Application.temporaryCachePath + "/music/";
    }

    /// <summary>
    /// 게임 중 개곡 이미지 받는 경로
    /// </summary>
    public static string GetMusicImagePath() {
        return Application.temporaryCachePath + "/musicimg/";
    }

    public static string GetBaseUrl() {
        string bid = GetBundleId();
        // Bundle ids ending in any of these suffixes use the Us base URL; every other id falls
        // back to the Kr one.
        if (bid.EndsWith("playus2") || bid.EndsWith("playus") || bid.EndsWith("playgl") || bid.EndsWith("RTapUS201201") || bid.EndsWith("RTapGlobal") || bid.EndsWith("RTapUS20101")) {
            return mUrlBaseUs;
        }
        return mUrlBaseKr;
    }
}
