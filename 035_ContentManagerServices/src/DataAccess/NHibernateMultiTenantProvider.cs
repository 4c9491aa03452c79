using NHibernate.Engine;
using NHibernate.MultiTenancy;

namespace ContentManager.Services.DataAccess
{
    /// <summary>
    /// Class <c>NHibernateMultiTenantProvider</c> is passed as the multi tenant strategy to NHibernate used
    /// in the case where multi tenant operation is required. That means employing different
    /// database types (MySQL versus SQL) that are driven by different connection strings.
    /// </summary>
    public class NHibernateMultiTenantProvider : AbstractMultiTenancyConnectionProvider
    {
        /// <summary>
        /// Called by NHibernate for each tenant session. Any tenant configuration that is not an
        /// NHibernateTenantConfiguration yields a null connection string.
        /// </summary>
        protected override string GetTenantConnectionString(TenantConfiguration tenantConfiguration, ISessionFactoryImplementor sessionFactory)
        {
            string connectionString = null; // May use outside a session factory.
            NHibernateTenantConfiguration nhtc = tenantConfiguration as NHibernateTenantConfiguration;
            if(nhtc != null)
            {
                connectionString = nhtc.GetConnectionString();
            }
            return connectionString;
        }
    }
}
