// Stand-in for the maker's device and store plug-ins (Iap on iOS, IapDroid on Android): ids from settings, no billing unless a test sets Iap.paid.
using System;
using System.Collections;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

public class Iap {
	/// <summary>Set only by tests: the stores then accept every payment. Otherwise each purchase is refused.</summary>
	public static bool paid;
	static int transactions;

	public static string GetUdid() {
		return Environment.GetEnvironmentVariable("RT_UDID") ?? "device-0001";
	}

	public static string GetBundleId() {
		return Environment.GetEnvironmentVariable("RT_BUNDLE_ID") ?? "com.rhythm.RTapGlobal";
	}

	public static void OpenURL(string url) {
		Engine.Print("OpenURL " + url);
	}

	public static void AddPayment(string productId, int quantity, int pay) {
		if (!paid) { Send("failedTransaction", "Payments are not available."); return; }
		transactions++;
		Send("completeTransaction", JsonConvert.SerializeObject(new {
			productid = productId, quantity = quantity, transactionid = (1000000000 + transactions).ToString() }));
	}

	public static void FinishTransaction(string transId) {
	}

	// As the plug-ins' UnitySendMessage: a message to the IapDelegate on the object named "Iap", delivered on a later frame.
	internal static void Send(string method, object value) {
		GameObject iap = GameObject.Find("Iap");
		if (iap != null) iap.GetComponent<MonoBehaviour>().StartCoroutine(Later(iap, method, value));
	}

	static IEnumerator Later(GameObject iap, string method, object value) {
		yield return null;
		iap.SendMessage(method, value);
	}
}

public class IapDroid {
	static readonly string[] tstoreIds = { "0900442269", "0900442272", "0900442273", "0900442274", "0900442275" };
	static readonly int[] tstoreCoins = { 1000, 3000, 5000, 10000, 30000 };
	static readonly int[] tstorePrices = { 1000, 3000, 5000, 9000, 25000 };

	public static void PlayInit() {
		Engine.Print("PlayInit");
	}

	public static void PlayAddPayment(string coin) {
		if (!Iap.paid) { Engine.Print("PlayAddPayment " + coin + ": no purchase"); return; }
		Iap.Send("playPurchaseOk", coin);
		Iap.Send("playPurchaseState", JsonConvert.SerializeObject(new {
			nonce = 0, orders = new[] { new { notificationId = "notify-" + coin, orderId = "order-" + coin,
				packageName = Iap.GetBundleId(), productId = coin, purchaseTime = 0, purchaseState = 0 } } }));
		Iap.Send("playPurchaseStateSig", "signature-" + coin);
	}

	// The RTapSK and RTapLG builds answer by openDialog; the T store build by tstoreOpenDialog.
	public static void AddPayment(int price) {
		string bid = Iap.GetBundleId();
		if (!Iap.paid) Iap.Send("openDialog", "cancel");
		else if (bid.EndsWith("RTapSK") || bid.EndsWith("RTapLG")) Iap.Send("openDialog", "ok");
		else Iap.Send("tstoreOpenDialog", null);
	}

	public static void AddPayment2(int price) {
		if (Iap.paid) Iap.Send("tstoreOpenDialog", null);
		else Iap.Send("tstoreQueryFail", "");
	}

	public static void TstoreQuery(string productId) {
		int i = Array.IndexOf(tstoreIds, productId);
		if (!Iap.paid || i < 0) { Iap.Send("tstoreQueryFail", ""); return; }
		Iap.Send("tstoreQueryOk", JsonConvert.SerializeObject(new {
			code = 0, status = 0, msg = "", productid = productId, productname = Thousands(tstoreCoins[i]) + " Coin",
			useperiod = "unlimited", price = Thousands(tstorePrices[i]), tstorecash = Thousands(1000) }));
	}

	public static void OpenToast(string msg) {
		Engine.Print("Toast: " + msg);
	}

	public static string GetMdn() {
		return Iap.paid ? "01012345678" : null;
	}

	public static void PlayConform(string notifyId) {
		Engine.Print("PlayConform " + notifyId);
	}

	public static string SktGetProductID(int coin) {
		return "RTapSK.coin" + coin;
	}

	public static string SktGetAppID() {
		return "OA00000001";
	}

	public static void SktPurchaseItem(string prodId) {
		Iap.Send(Iap.paid ? "sktPurchaseItemComplete" : "sktPurchaseItemCancel", prodId);
	}

	public static string LguGetProductID(int coin) {
		return "RTapLG.coin" + coin;
	}

	public static void LguPurchaseItem(string prodId) {
		Iap.Send(Iap.paid ? "lguPurchaseItemComplete" : "lguPurchaseItemCancel", prodId);
	}

	static string Thousands(int n) {
		return n.ToString("#,##0", CultureInfo.InvariantCulture);
	}
}
