// Stand-in for ADODB's Connection interop types (ADODB is a COM library no registry serves): a connection that only
// holds its connection string.
namespace ADODB
{
    public interface _Connection
    {
        string ConnectionString { get; set; }
    }

    public class ConnectionClass : _Connection
    {
        public string ConnectionString { get; set; }
    }
}
