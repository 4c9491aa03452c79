/*
 * Ways of hosting slide shows, numbered from zero in order.
 */
namespace ContentManager.DataModel {

	public enum PowerPointHost {
		OfficeViewer,
		InternetExplorer,
		SimpleSlideShow,
		PlayerManager,
	}
}
