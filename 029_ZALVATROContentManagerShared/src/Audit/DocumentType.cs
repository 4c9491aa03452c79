/*
 * Lists three document kinds, Html, Xml and Word, numbered 0 to 2.
 */
namespace ZALVATRO.ContentManagerShared.Audit
{
	public enum DocumentType
	{
		Html,
		Xml,
		Word
	};
}
