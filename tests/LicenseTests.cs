/*
 * Checks three things: the thirty-day trial, detection of a clock set back, and that a code
 * refused by the licence server is neither stored nor marks the copy as registered. The first two
 * tests clear FirstRun or LastTime at the end.
 */
using System;
using PelraVex;
using PelraVex.Common;
using PelraVex.Handle;
using SiteManager.MainForm;
using Xunit;

public class LicenseTests
{
    [Fact]
    public void TrialEndsThirtyDaysAfterTheStoredFirstRun()
    {
        DatabaseInitializer.Init();
        Cuy.Set("FirstRun", null);
        ConfigInitializer.Gv();
        // A FirstRun of now puts the trial end just under 30 days ahead, because some time passes
        // between Gv and the check.
        Assert.InRange(AppState.A17 - DateTime.Now, TimeSpan.FromDays(29.9), TimeSpan.FromDays(30.0));
        Cuy.Set("FirstRun", DateTime.Now.AddDays(-31.0).Ticks.ToString());
        ConfigInitializer.Gv();
        Assert.True(DateTime.Now > AppState.A17);
        Cuy.Set("FirstRun", null);
        ConfigInitializer.Gv();
    }

    [Fact]
    public void ClockTurnedBackIsCaughtAndTheLatestTimeNeverGoesBack()
    {
        DatabaseInitializer.Init();
        string future = DateTime.Now.AddDays(1.0).Ticks.ToString();
        // With LastTime a day ahead, Gv keeps A at that future value. The current time then reads
        // as earlier than A, while a time two days ahead does not, and LastTime stays unchanged.
        Cuy.Set("LastTime", future);
        ConfigInitializer.Gv();
        Assert.True(WindowHelper.Hn(DateTime.Now, isShow: false));
        Assert.False(WindowHelper.Hn(DateTime.Now.AddDays(2.0), isShow: false));
        Assert.Equal(future, Cuy.Get("LastTime"));
        Cuy.Set("LastTime", null);
        ConfigInitializer.Gv();
        Assert.False(WindowHelper.Hn(DateTime.Now, isShow: false));
    }

    [Fact]
    public void RegistrationRefusedByTheLicenceServerIsNotStored()
    {
        DatabaseInitializer.Init();
        using (LocalServer server = new LocalServer())
        {
            // The space in "AB 12" is escaped as %20, so only this exact raw URL gets the 403
            // answer.
            server.Answer("/license?code=AB%2012", 403, "refused");
            AppConfig.Wu = server.Url;
            Assert.Equal(AppStrings.Ec, RegisterPage.Rg(" "));
            Assert.Equal("refused", RegisterPage.Rg("AB 12"));
            // The blank code is rejected before any request is sent, so exactly one request
            // arrives.
            Assert.Equal(new string[1] { "/license?code=AB%2012" }, server.Requests);
        }
        Assert.False(AppState.A19);
        Assert.Null(Cuy.Get("Code"));
    }
}
