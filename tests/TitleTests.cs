using UnityEngine;
using Xunit;

public class TitleTests : Play
{
    [Fact]
    public void TitleShowsMusicLogosThenMenuWithStartSelected()
    {
        Assert.Equal("TitleMusic", SoundManager.CurrentMusic.name);
        Host.Run(2);
        Assert.True(Panel("titleLogo").activeInHierarchy);
        Assert.False(Panel("titleMenuPanel").activeSelf);
        Host.Run(7);
        Assert.True(Panel("titleMenuPanel").activeInHierarchy);
        Assert.Equal("TitleStartButton", Selected.name);
        Assert.Empty(Host.Errors);
    }
}
