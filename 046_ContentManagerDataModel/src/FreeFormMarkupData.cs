namespace ContentManager.DataModel
{
	/// <summary>
	/// Data to be used when generating RenderableContent.
	/// </summary>
	public class FreeFormMarkupData : FreeFormTextData
	{
	}
}
