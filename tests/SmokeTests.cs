using Xunit;

public class SmokeTests : EngineTest
{
    [Fact]
    public void StoryStarts()
    {
        Scenes.BuildStory();
        var output = new System.IO.StringWriter();
        var host = new Host(output);
        host.Execute("wait 2");
        Assert.Contains("Сразу к делу", output.ToString());
    }
}
