/*
 * The responses to a template player stopping, based on what plays next.
 */
namespace Signage.Playlists {
	internal enum TemplatePlayerStoppedResponse { 
		None,
		Interruption,
		NextIsSame,
		NextIsDifferent
   }
}
