using System.CodeDom.Compiler;

namespace ContentManagerClient.Properties
{

  #pragma warning restore 1591


  [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
  [System.Diagnostics.DebuggerNonUserCode]
  internal class Resources
  {
    #region Static Fields 
    private static System.Resources.ResourceManager resourceMan;
    private static System.Globalization.CultureInfo resourceCulture;
    #endregion


    #region Constructors 
    internal Resources() : base()
    {
    }
    #endregion


    #region Members 
    /// <summary>
    /// Returns the cached ResourceManager instance used by this class.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static System.Resources.ResourceManager ResourceManager
    {
      get
      {
        if ((resourceMan == null))
        {
          System.Resources.ResourceManager temp = new System.Resources.ResourceManager("ContentManagerClient.Properties.Resources", typeof(Resources).Assembly);
          resourceMan = temp;
        }

        return resourceMan;
      }
    }


    /// <summary>
    /// Overrides the current thread's CurrentUICulture property for all resource lookups using this strongly typed resource class.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static System.Globalization.CultureInfo Culture
    {
      get
      {
        return resourceCulture;
      }
      set
      {
        resourceCulture = value;
      }
    }


    internal static System.Drawing.Icon ContentManagerClient
    {
      get
      {
        return ((System.Drawing.Icon)(ResourceManager.GetObject("ContentManagerClient", resourceCulture)));
      }
    }
    #endregion
  }


  #pragma warning restore 1591
}
