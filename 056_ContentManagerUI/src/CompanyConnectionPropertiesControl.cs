namespace ContentManager.UI
{
    /// <summary>
    /// The Connection Properties page of a company: a company is the root location, so it takes the
    /// location's page.
    /// </summary>
    public class CompanyConnectionPropertiesControl : LocationConnectionPropertiesControl
    {
    }
}
