/*
 * Drives the coin shop through each in-app purchase path the game chooses from the platform and
 * bundle id environment variables, then checks what was printed, the coin balance and that the
 * shop came back unlocked. Every test calls OpenShop first, because Buy, AssertUnlocked, TstoreOtp
 * and Key all use the game and shop fields it fills. Iap.paid and GameServer.Paid decide whether
 * the store side and the server treat the purchase as paid. Dispose clears both flags and writes
 * back the environment variables read when the instance was built, so later tests see the original
 * settings.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class PurchaseTests : IDisposable
{
    /// <summary>
    /// Read at construction, before any test changes them, so Dispose can put them back; if a
    /// variable was unset, restoring null removes it again.
    /// </summary>
    readonly string platform = Environment.GetEnvironmentVariable("RT_PLATFORM");
    readonly string bundle = Environment.GetEnvironmentVariable("RT_BUNDLE_ID");
    Game game;
    MusicSelect shop;

    public void Dispose()
    {
        Iap.paid = GameServer.Paid = false;
        Settings(platform, bundle);
    }

    static void Settings(string platform, string bundle)
    {
        Environment.SetEnvironmentVariable("RT_PLATFORM", platform);
        Environment.SetEnvironmentVariable("RT_BUNDLE_ID", bundle);
    }

    // Logs in with the store's settings, closes the notices and opens the coin shop.
    void OpenShop(string platform, string bundle, bool paid = true)
    {
        game = new Game();
        // Set after the Game is built and before the Title scene loads, together with the paid
        // flags.
        Settings(platform, bundle);
        Iap.paid = GameServer.Paid = paid;
        game.Load("Title");
        game.Do("wait 0.2").Tap("button btnClose").Do("wait 0.1").Tap("button btnsTop[1]").Do("wait 1");
        shop = (MusicSelect)UnityEngine.Object.FindObjectOfType(typeof(MusicSelect));
        // Every test starts from 1000 coins, so 2000 afterwards means one 1000-coin purchase was
        // credited and 1000 means nothing was.
        Assert.Equal(1000, Global.mCoin);
    }

    void Buy() { game.Tap("button btnBuy").Do("wait 0.3"); }

    /// <summary>
    /// The shop counts as unlocked when no payment is pending, popup 1 is still open and the buy
    /// button's screen line lacks "disabled"; First throws if no line shows btnBuy.
    /// </summary>
    void AssertUnlocked(int coins)
    {
        Assert.False(shop.mPaying);
        Assert.Equal(1, shop.mPopup);
        Assert.DoesNotContain("disabled", game.Screen().Split('\n').First(l => l.Contains("button btnBuy")));
        Assert.Equal(coins, Global.mCoin);
    }

    /// <summary>
    /// Each row pairs a store path with the line it prints when the purchase is not paid.
    /// </summary>
    [Theory]
    [InlineData("IPhonePlayer", "com.rhythm.RTapGlobal", "failedTransaction")]
    [InlineData("Android", "com.rhythm.RTapGlobal", "openDialog: cancel")]
    [InlineData("Android", "com.rhythm.playgl", "no purchase")]
    public void UnpaidBuyAddsNoCoinsAndUnlocksTheShop(string platform, string bundle, string answer)
    {
        OpenShop(platform, bundle, false);
        Buy();
        Assert.True(game.Printed(answer));
        Assert.False(game.Printed("coins added"));
        AssertUnlocked(1000);
    }

    [Fact]
    public void IosCompleteTransactionPostsAddpurchaseAndAddsTheCoins()
    {
        OpenShop("IPhonePlayer", "com.rhythm.RTapGlobal");
        Buy();
        Assert.True(game.Printed("completeTransaction: {\"productid\":\"com.rhythm.RTapGlobal.point1\""));
        AssertUnlocked(2000);
    }

    [Fact]
    public void TheServerRefusesAPurchaseNotPaidAndTheShopUnlocks()
    {
        OpenShop("IPhonePlayer", "com.rhythm.RTapGlobal");
        // Only the server flag is cleared, after login, so the store side completes while the
        // server refuses the purchase.
        GameServer.Paid = false;
        Buy();
        Assert.True(game.Printed("Payment was not made."));
        AssertUnlocked(1000);
    }

    [Fact]
    public void GooglePlayPostsAddpurchasePlAndConfirmsEachNotifyId()
    {
        OpenShop("Android", "com.rhythm.playgl");
        Assert.True(game.Printed("PlayInit"));
        Buy();
        Assert.True(game.Printed("UploadTransaction_pl: {\"result\":true"));
        Assert.True(game.Printed("PlayConform notify-coin1"));
        AssertUnlocked(2000);
    }

    [Fact]
    public void SktPostsAddpurchaseSktWithItsMd5KeyAndAddsTheCoins()
    {
        OpenShop("Android", "com.rhythm.RTapSK");
        Buy();
        Assert.True(game.Printed("UploadTransaction_skt: {\"result\":true"));
        AssertUnlocked(2000);
    }

    [Fact]
    public void TheServerRefusesAnSktKeyMadeForAnotherUser()
    {
        OpenShop("Android", "com.rhythm.RTapSK");
        // Changing the user id after login is enough for the server to refuse; the balance stays
        // at 1000.
        Global.mUserId++;
        Buy();
        Assert.True(game.Printed("The purchase was refused."));
        AssertUnlocked(1000);
    }

    [Fact]
    public void LguCompletesAndUnlocksTheShop()
    {
        OpenShop("Android", "com.rhythm.RTapLG");
        Buy();
        Assert.True(game.Printed("openDialog: ok"));
        AssertUnlocked(1000);
    }

    // Buy in the T-store dialog; the keypad's 4 digits as its labels show them.
    int[] TstoreOtp()
    {
        game.Tap("button tstoreBtns[0]").Do("wait 0.1");
        // Collects the single-digit tstoreLabel labels in screen order; exactly four must be
        // found.
        int[] otp = Regex.Matches(game.Screen(), "label \"(\\d)\" tstoreLabel").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        Assert.Equal(4, otp.Length);
        return otp;
    }

    /// <summary>
    /// Keypad buttons 0 to 8 hold digits 1 to 9 and button 10 holds 0, so Key(7) taps
    /// tstoreOtpBtns[6] and Key(0) taps tstoreOtpBtns[10].
    /// </summary>
    void Key(int d) { game.Tap("button tstoreOtpBtns[" + (d == 0 ? 10 : d - 1) + "]"); }

    [Fact]
    public void TstoreDialogCashToggleAndOtpPostAddpurchaseTs()
    {
        OpenShop("Android", "com.rhythm.RTapGlobal");
        Buy();
        Assert.Equal(1, shop.mTstoreMode);
        Assert.Contains("label \"1,000 Coin\" tstoreLabel", game.Screen());
        Assert.Contains("label \"1,000원\" tstoreLabel", game.Screen());
        // Turning the cash toggle off drops the cash amount shown from 1,000 to 0.
        game.Tap("toggle tstoreTcashBtn off").Do("wait 0.1");
        Assert.Contains("label \"0원\" tstoreLabel", game.Screen());
        int[] otp = TstoreOtp();
        // (otp[0] + 1) % 10 always differs from otp[0], e.g. 9 gives 0, so the first key entered
        // is wrong before the first three correct digits follow.
        Key((otp[0] + 1) % 10);
        foreach (int d in otp.Take(3)) Key(d);
        // The dialog stays in mode 2 until the fourth correct digit is entered.
        Assert.Equal(2, shop.mTstoreMode);
        Key(otp[3]);
        game.Do("wait 0.3");
        Assert.True(game.Printed("Toast: 1000 coins added."));
        AssertUnlocked(2000);
    }

    /// <summary>
    /// Cancel comes either from the dialog's second button or from keypad button 11 after the
    /// keypad is opened.
    /// </summary>
    [Theory]
    [InlineData(false, "button tstoreBtns[1]")]
    [InlineData(true, "button tstoreOtpBtns[11]")]
    public void TstoreCancelInTheDialogOrOnTheKeypadUnlocksTheShop(bool keypad, string cancel)
    {
        OpenShop("Android", "com.rhythm.RTapGlobal");
        Buy();
        if (keypad) TstoreOtp();
        game.Tap(cancel).Do("wait 0.1");
        Assert.Equal(0, shop.mTstoreMode);
        Assert.False(game.Printed("UploadTransaction"));
        AssertUnlocked(1000);
    }

    [Fact]
    public void TstoreWithoutPhoneServiceToastsAndUnlocksTheShop()
    {
        OpenShop("Android", "com.rhythm.RTapGlobal");
        Buy();
        int[] otp = TstoreOtp();
        // Cleared only after the keypad is open, so the failure comes at the last step and the
        // toast is shown.
        Iap.paid = false;
        foreach (int d in otp) Key(d);
        game.Do("wait 0.3");
        Assert.True(game.Printed("Toast: Phone Service is required."));
        AssertUnlocked(1000);
    }
}
