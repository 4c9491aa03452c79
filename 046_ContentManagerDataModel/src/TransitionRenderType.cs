/*
 * How transitions render; Other is zero, so it is the default.
 */
namespace ContentManager.DataModel {
	public enum TransitionRenderType {
		Other,
		PixelShader,
		Transitionals
	}
}
