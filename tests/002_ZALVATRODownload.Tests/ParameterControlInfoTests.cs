using ContentManager.DataModel.Apps;
using ZALVATRO.Import.Apps;
using Xunit;

/// <summary>
/// App parameter domains with a fault in them, as publishing an app checks them.
/// </summary>
public class ParameterControlInfoTests
{
    [Fact]
    public void FaultyDomain_IsReportedInsteadOfThrowing()
    {
        // A JSON syntax error: the parameter is invalid, and a value check still gives an answer.
        var broken = new ParameterControlInfo(SignAppMetaParameter.ControlType.Dropdown, "{\"possibleValues\": [\"a\"", null, null);
        Assert.False(broken.IsValid);
        Assert.True(broken.IsValueValidAndInPossibleValues("a"));

        // A URL kind list holding a number: the number is skipped and the default kind applies.
        var url = new ParameterControlInfo(SignAppMetaParameter.ControlType.Url, "{\"kind\": [1]}", null, null);
        Assert.Equal(ParameterControlInfo.UrlControlKind.File, url.Kind);
    }
}
