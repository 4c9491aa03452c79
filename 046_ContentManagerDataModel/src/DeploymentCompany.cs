/*
 * Company subclass that adds only a public parameterless constructor.
 */
namespace ContentManager.DataModel
{
    public class DeploymentCompany : Company
    {
        public DeploymentCompany()
        { }
    }
}
