using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LogoScreenTests : SceneTest
{
    [Fact]
    public void LogosShowInTurnAndTheTitleLoadsOnlyAfterTheLast()
    {
        Host.Load("Logo");
        var logoScreen = Object.FindObjectOfType<LogoScreen>();
        var image = Object.FindObjectOfType<LogoScreenUIController>().image;

        Player.Run(1f);
        Assert.Equal(0, logoScreen.currentLogo);
        Assert.True(image.color.a > 0.9f);   // halfway through its 2 s: fully shown

        Player.Run(1.5f);
        Assert.Equal(1, logoScreen.currentLogo);
        Assert.Equal("Engine", image.sprite.name);
        Assert.True(image.color.a < 0.8f);
        Assert.Equal("Logo", SceneManager.GetActiveScene().name);   // the title waits, loaded in the background

        Player.Run(0.2f, InputScript.Parse(new[] { "0 Space" }));   // a key skips the last logo
        Assert.Equal("Intro", SceneManager.GetActiveScene().name);
    }
}
