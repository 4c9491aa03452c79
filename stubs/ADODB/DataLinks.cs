// Stand-in for MSDASC's DataLinks (the OLE DB data-link dialog, a COM piece no registry serves): no dialog is shown.
// PromptEdit accepts the connection it is given as it is; PromptNew makes no new link and answers null, as a
// cancelled dialog does.
namespace MSDASC
{
    public interface DataLinks
    {
        object PromptNew();

        bool PromptEdit(ref object pADOConnection);
    }

    public class DataLinksClass : DataLinks
    {
        public object PromptNew()
        {
            return null;
        }

        public bool PromptEdit(ref object pADOConnection)
        {
            return pADOConnection is ADODB._Connection;
        }
    }
}
