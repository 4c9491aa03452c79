/*
 * Lets a type supply a hash code computed over its values through GetValuesHashCode.
 */
namespace ContentManager.Services.WebApiDataService
{
    public interface IHashCodeAdapter
    {
        int GetValuesHashCode();
    }
}
