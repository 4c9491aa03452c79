/*
 * Pairs a dropped file with the drop point's X and Y.
 */
namespace ContentManager.UI.Controls;

public record DroppedFileCoordinates( DroppedFile File, int X, int Y );
