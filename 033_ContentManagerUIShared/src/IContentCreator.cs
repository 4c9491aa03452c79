/*
 * Creates new content of a given type under a category and creates and adds categories.
 */
using ContentManager.DataModel;
using System;

namespace ContentManager.UI.Shared;

public interface IContentCreator
{
    Content CreateNewContent(Type contentType, ContentCategory parentCategory);
    ContentCategory CreateAndAddCategory(ContentCategory? parentCategory = null);
}
