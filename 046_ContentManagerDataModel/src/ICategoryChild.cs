namespace ContentManager.DataModel
{
    /// <summary>
    /// Marks a level that can be placed as a child of a category.
    /// </summary>
    public interface ICategoryChild
    {
    }
}
