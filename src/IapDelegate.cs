/*
 * Links in-app purchase flows to a game server and reports the outcome to MusicSelect. One-string
 * callback methods receive results from the IapDroid store calls, and the Upload coroutines post
 * the purchase details, plus the login fields from Global, to an endpoint under
 * Global.GetBaseUrl(). A JSON reply whose result is true updates Global.mCoin and calls
 * musicSelect.HndlFinishTransaction(true), while the fail and cancel callbacks call it with false.
 * Several flows sit side by side, and the callback that fires decides which one runs: receipt
 * upload, tstore query and purchase, signed play purchase, and skt and lgu purchase.
 */
using UnityEngine;
using System.Collections;
using JsonFx.Json;
using System;
using System.Security.Cryptography;
using System.Text;

public class IapDelegate : MonoBehaviour {
	/// <summary>
	/// Coin amount of the current purchase. It picks the product id in tstoreOpenDialog and in the
	/// skt and lgu lookups, and UploadTransaction_ts sends it.
	/// </summary>
	public int coinToBuy;
	public int price;
	/// <summary>
	/// Counts calls to tstoreOpenDialog: the first call goes to AddPayment2, and later calls go to
	/// the product query.
	/// </summary>
	public int phase;
	public bool tstoreTcash;
	public QueryInfoResult queryInfoResult;
	private MusicSelect musicSelect;
	/// <summary>
	/// Server reply shape for the receipt and skt-free uploads, filled by JsonReader from the JSON
	/// fields of the same names.
	/// </summary>
	private class Result {
		public bool result;
		public int coin;
		public string transId;
		public string msg;
	}
	/// <summary>
	/// Holds the signed data from playPurchaseState until playPurchaseStateSig arrives, so these
	/// two callbacks have to come in that order.
	/// </summary>
	private string playSignedData;
	private int value = -2;
	
	void Start () {
		GameObject camObj = Camera.main.gameObject;
		musicSelect = camObj.GetComponent<MusicSelect>();
	}
	
	void Update () {
	
	}
	
	void productsRequest(string param) {
		Debug.Log("productsRequest: " + param);
	}
	
	void completeTransaction(string param) {
		Debug.Log("completeTransaction: " + param);
		StartCoroutine(UploadTransaction(param));
	}
	
	void failedTransaction(string param) {
		Debug.Log("failedTransaction: " + param);
		musicSelect.HndlFinishTransaction(false);
	}
	
	/// <summary>
	/// On success the store transaction is closed with the transId the server returns, then the
	/// coin balance is updated. A null parse or a false result counts as failure.
	/// </summary>
	IEnumerator UploadTransaction(string receipt) {
		WWWForm form = new WWWForm();
		form.AddField("receipt", receipt);
		Global.GetLoginParam(form);
		string url = Global.GetBaseUrl() + "addpurchase";
		WWW www = new WWW(url, form);
		
		yield return www;
		Debug.Log(www.text);
		
		Result result = JsonReader.Deserialize<Result>(www.text);
		if(result != null && result.result) {
			Iap.FinishTransaction(result.transId);
			Global.mCoin = result.coin;
			musicSelect.HndlFinishTransaction(true);
		} else {
			musicSelect.HndlFinishTransaction(false);
		}
	}
	
	void openDialog(string param) {
		Debug.Log("openDialog: " + param);
		// Only the exact string "ok" continues. The bundle id suffix then picks the skt or lgu
		// purchase, and a bundle id that matches neither does nothing further.
		if(param == "ok") {
			string bundleId = Global.GetBundleId();
			if(bundleId.EndsWith("RTapSK")) {
				sktOpenDialog();
			} else if(bundleId.EndsWith("RTapLG")) {
				lguOpenDialog();
			}
		} else {
			musicSelect.HndlFinishTransaction(false);
		}
	}
	
	void tstoreOpenDialog() {
		// From the second call on, coinToBuy is mapped to a product id and queried. An amount
		// outside the five listed cases leaves productId null.
		phase++;
		if(phase > 1) {
			string productId = null;
			switch(coinToBuy) {
			case 1000:
				productId = "0900442269";
				break;
			case 3000:
				productId = "0900442272";
				break;
			case 5000:
				productId = "0900442273";
				break;
			case 10000:
				productId = "0900442274";
				break;
			case 30000:
				productId = "0900442275";
				break;
			}
			IapDroid.TstoreQuery(productId);
		} else {
			IapDroid.AddPayment2(price);
		}
	}

	void tstoreQueryOk(string param) {
		Debug.Log(param);
		// A successful parse switches musicSelect to tstore mode 1. A null parse changes nothing
		// and reports nothing.
		queryInfoResult = JsonReader.Deserialize<QueryInfoResult>(param);
		if(queryInfoResult != null) {
			musicSelect.mTstoreMode = 1;
		}		
	}
	
	void tstoreQueryFail(string param) {
		// A null or empty message is replaced, so the toast always has text.
		if(param == null || param.Length == 0)
			param = "Phone Service is required.";
			
		IapDroid.OpenToast(param);
		musicSelect.HndlFinishTransaction(false);
	}
	
	public class QueryInfoResult {
		public int code;
		public int status;
		public string msg;
		public string productid;
		public string productname;
		public string useperiod;
		public string price;
		public string tstorecash;
	}
	
	public void AddPurchase_ts() {
		StartCoroutine(UploadTransaction_ts(coinToBuy));
	}
	
	IEnumerator UploadTransaction_ts(int coin) {
		Debug.Log("UploadTransaction_ts start");
		// A null mdn skips the upload and reports failure with a toast.
		string mdn= IapDroid.GetMdn();  // android 
		if(mdn != null) {
			WWWForm form = new WWWForm();
			form.AddField("coin", coin);
			form.AddField("mdn", mdn);
			form.AddField("tcash", tstoreTcash ? 1 : 0);
			Global.GetLoginParam(form);
			
			string url = Global.GetBaseUrl() + "addpurchase_ts";
			WWW www = new WWW(url, form);
			Debug.Log("UploadTransaction_ts 1");
			yield return www;
			Debug.Log("UploadTransaction_ts: " + www.text);

			Result result = JsonReader.Deserialize<Result>(www.text);
			if(result != null && result.result) {
				Global.mCoin = result.coin;
				musicSelect.HndlFinishTransaction(true);
			} else {
				musicSelect.HndlFinishTransaction(false);
			}
			// The server's msg is shown whenever a reply parses, whether or not the purchase
			// succeeded.
			if(result != null)
				IapDroid.OpenToast(result.msg);
		} else {
			musicSelect.HndlFinishTransaction(false);
			IapDroid.OpenToast("Phone Service is required.");
		}
	}

	void playPurchaseOk(string param) {
		// Only flags musicSelect as paying; the coin update waits for the two signed-data
		// callbacks.
		musicSelect.mPaying = true;
		Debug.Log("playPurchaseOk " + param);
	}
	
	void playPurchaseState(string param) {
		playSignedData = param;
		Debug.Log("playPurchaseState ");
	}
	
	void playPurchaseStateSig(string param) {
		Debug.Log("playPurchaseStateSig ");
		StartCoroutine(UploadTransaction_pl(playSignedData, param));
	}
	
	IEnumerator UploadTransaction_pl(string signedData, string signature) {
		Debug.Log("UploadTransaction_pl start");
		WWWForm form = new WWWForm();
		form.AddField("signedData", signedData);
		form.AddField("signature", signature);
		Global.GetLoginParam(form);
		
		string url = Global.GetBaseUrl() + "addpurchase_pl";
		WWW www = new WWW(url, form);
		yield return www;
		Debug.Log("UploadTransaction_pl: " + www.text);
		
		Result_pl result = JsonReader.Deserialize<Result_pl>(www.text);
		if(result != null && result.result) {
			Global.mCoin = result.coin;
			// After the coin update, each id in notifyIds is passed to IapDroid.PlayConform. A
			// null or empty list skips this step.
			if(result.notifyIds != null && result.notifyIds.Length > 0) {
				foreach(string id in result.notifyIds) {
					IapDroid.PlayConform(id);
				}
			}
			musicSelect.HndlFinishTransaction(true);
		} else {
			musicSelect.HndlFinishTransaction(false);
		}
	}

	private class Result_pl {
		public bool result;
		public int coin;
		public string[] notifyIds;
		public int debug;
	}
	
	void sktOpenDialog() {
		string sProdId = IapDroid.SktGetProductID(coinToBuy);
		IapDroid.SktPurchaseItem(sProdId);
	}
	
	void sktPurchaseItemComplete(string param) {
		// The upload uses coinToBuy as it is when this callback fires, not as it was when the
		// dialog opened.
		StartCoroutine(UploadTransaction_skt(coinToBuy));
	}
	
	void sktPurchaseItemCancel(string param) {
		musicSelect.HndlFinishTransaction(false);
	}
	
	void sktOnError(string param) {
		musicSelect.HndlFinishTransaction(false);
	}
	
	private class Result_skt {
		public bool result;
		public int coin;
	}

	IEnumerator UploadTransaction_skt(int coin) {
		Debug.Log("UploadTransaction_skt start");
		string appId = IapDroid.SktGetAppID();
		string prodId = IapDroid.SktGetProductID(coin);
		// The key hashes the user id, app id, product id and this timestamp, and the same
		// timestamp string goes into the form next to pkey.
		string timestamp = GetUnixTimestamp().ToString();
		string pkey = GetPurchaseKey(Global.mUserId, appId, prodId, timestamp);
		string pver = "1";

		WWWForm form = new WWWForm();
		Global.GetLoginParam(form);
		form.AddField("coin", coin);
		form.AddField("timestamp", timestamp);
		form.AddField("pver", pver);
		form.AddField("pkey", pkey);

		string url = Global.GetBaseUrl() + "addpurchase_skt";
		WWW www = new WWW(url, form);
		Debug.Log("UploadTransaction_skt 1");
		yield return www;
		Debug.Log("UploadTransaction_skt: " + www.text);
		
		Result_skt result = JsonReader.Deserialize<Result_skt>(www.text);
		if(result != null && result.result) {
			Global.mCoin = result.coin;
			musicSelect.HndlFinishTransaction(true);
		} else {
			musicSelect.HndlFinishTransaction(false);
		}
	}


	void lguOpenDialog() {
		string sProdId = IapDroid.LguGetProductID(coinToBuy);
		IapDroid.LguPurchaseItem(sProdId);
	}
	
	void lguPurchaseItemComplete(string param) {
		// The lgu flow reports success at once with no server upload, so Global.mCoin is not
		// changed here.
		musicSelect.HndlFinishTransaction(true);
	}
	
	void lguPurchaseItemCancel(string param) {
		musicSelect.HndlFinishTransaction(false);
	}
	
	void lguOnError(string param) {
		musicSelect.HndlFinishTransaction(false);
	}
	
	private class Result_lgu {
		public bool result;
		public int coin;
	}
	
	/// <summary>
	/// Joins fixed literal pieces around each argument in this order and returns the MD5 of the
	/// result as uppercase hex. Changing any piece, or the order, changes every key.
	/// </summary>
	public static string GetPurchaseKey(long userid, string appId, string prodId, string timestamp) {
		string src = "SALT_PART_1" + userid + "SALT_PART_2" + appId + "SALT_PART_3" + prodId + "SALT_PART_4" + timestamp + "SALT_PART_5";
		return GetMD5HashString(src);
	}

	public static string GetMD5HashString(string unhashed) {
		// ASCII encoding turns any non-ASCII character into '?', so such input hashes the same as
		// its '?' form.
		byte[] aBytes = Encoding.ASCII.GetBytes(unhashed);
		MD5 aMD5Reg = MD5.Create();
		byte[] aHashedBytes = aMD5Reg.ComputeHash(aBytes);
		StringBuilder aBuilder = new StringBuilder();
		for(int nIndex = 0; nIndex < aHashedBytes.Length; ++nIndex)
		{
			// "x2" writes each byte as two lowercase hex digits, giving 32 characters for MD5's 16
			// bytes, which ToUpper then makes uppercase.
			aBuilder.Append(aHashedBytes[nIndex].ToString("x2"));
		}
		return aBuilder.ToString().ToUpper();
	}

	public static long GetUnixTimestamp( )
	{
		// Ticks are 100 ns units. Subtracting the tick count at the Unix epoch and dividing by
		// 10,000,000 gives whole seconds, with any fraction truncated.
		return  (DateTime.Now.ToUniversalTime().Ticks - 621355968000000000) / 10000000;
	}

}
