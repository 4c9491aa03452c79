/*
 * Builds a tree of ContentTreeItem nodes by recursing over each content's Nodes, filtering as it
 * goes. A non-category child is kept only if the predicate accepts it. A category is always
 * descended into but kept only if it ends up with children or its id is in validEmptyCategoryIds.
 * ContainsDescendantWithId searches the finished tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.DataModel;

public class ContentTreeItem
{
    public ContentTreeItem( Content content ) : this( content, x => true, new HashSet<Guid>() )
    {
    }

    public ContentTreeItem( Content content, Predicate<Content> filteringPredicate, ISet<Guid> validEmptyCategoryIds )
    {
        ContainedContent = content;
        Children = new List<ContentTreeItem>();

        // A null predicate accepts everything, and this replacement is passed on to every level.
        var predicateToRun = filteringPredicate ?? ( x => true );

        // Nodes that are not Content are skipped; categories bypass the predicate here.
        var childrenContents = content.Nodes
                              .Where( x => x is Content && ( x is ContentCategory || predicateToRun( (Content)x ) ) );

        foreach( var childContent in childrenContents )
        {
            var childTreeItem = new ContentTreeItem( (Content)childContent, predicateToRun, validEmptyCategoryIds );
            // Example: a category whose only child fails the predicate ends with no children and
            // is dropped, unless its UniqueId is in the valid-empty set.
            bool addChildTreeItem = !( childContent is ContentCategory ) || validEmptyCategoryIds.Contains( childContent.UniqueId ) || childTreeItem.Children.Any();
            if( addChildTreeItem )
            {
                Children.Add( childTreeItem );
            }
        }
    }

    public bool ContainsDescendantWithId( Guid id )
    {
        // Checks all direct children before recursing, so an id found at this level ends the
        // search without descending.
        bool found = Children.Any( x => x.ContainedContent.UniqueId == id );

        if( !found )
        {
            found = Children.Any( x => x.ContainsDescendantWithId( id ) );
        }

        return found;
    }

    public Content         ContainedContent { get; }

    public List<ContentTreeItem> Children { get; }
}
