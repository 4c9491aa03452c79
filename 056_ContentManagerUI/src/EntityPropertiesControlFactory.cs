using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZALVATRO.UtilWebApiClient;

namespace ContentManager.UI
{
    /// <summary>
    /// Maps an entity to its properties control; an unknown type throws ArgumentException.
    /// </summary>
    public static class EntityPropertiesControlFactory
    {
        /// <summary>
        /// Creates a new <see cref="EntityPropertiesControl" /> for <paramref name="entity"/>.
        /// </summary>
        /// <param name="entity">The object for which to display properties.</param>
        /// <param name="context">The player context for the control.</param>
        /// <param name="httpClientFacotry">Http factory used by some properties dialogs.</param>
        public static EntityPropertiesControl New(object entity, IPlayerContext context, IHttpClientFactory httpClientFacotry)
        {
            EntityPropertiesControl epc;
            if (entity is Company)
            {
                epc = new CompanyPropertiesControl();
            }
            else if (entity is Location)
            {
                epc = new LocationPropertiesControl();
            }
            else if (entity is CloudApp)
            {
                // Tested before Machine so a CloudApp is matched by type before the IsCloudApp
                // flag is read.
                epc = new CloudAppPropertiesControl();
            }
            else if (entity is Machine machine)
            {
                epc = machine.IsCloudApp ? new CloudAppPropertiesControl() : new MachinePropertiesControl();
            }
            else if (entity is Channel)
            {
                epc = new ChannelPropertiesControl();
            }
            else if (entity is ZALVATRO.CmCpWebShared.ConnectionInfo)
            {
                epc = new ConnectionPropertiesControl(httpClientFacotry);
            }
            else if (entity is Playlist)
            {
                epc = new PlaylistPropertiesControl();
            }
            else if (entity is CategoryBase)
            {
                epc = new CategoryPropertiesControl();
            }
            else
            {
                // A null entity throws NullReferenceException here instead, from GetType.
                throw new System.ArgumentException("Unknown entity type: " + entity.GetType());
            }

            // Context is set only after construction, so constructors of these controls cannot
            // rely on it.
            epc.Context = context;

            return epc;
        }

        public static bool CanCreate(object entity)
        {
            // Gives true for the same types that New accepts (Machine and CloudApp are Channels).
            return entity is ZALVATRO.CmCpWebShared.ConnectionInfo or Company or Location
                or Channel or Playlist or CategoryBase;
        }
    }
}
