/*
 * Reports content items that a player machine may not be able to play. It offers two resolutions
 * in order: deploy anyway, or skip the machine. Both take the factory's path iterator or the
 * factory itself. It reports severity 8. Description and ToString list at most five item names
 * before "and more...", while GetDisplayParameters lists every item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Deploy.DeploymentResolutions;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;

namespace ZalvaTro.Deploy.DeploymentProblems
{
    class DeploymentProblemUnsupportedContent : DeploymentProblem
    {
        private readonly List<Content> _contentItems;

        public DeploymentProblemUnsupportedContent( DeploymentData deploymentData, List<Content> contentItems, DeploymentProblemFactory factory, IPlayerContext context, ILevel source )
            : base( deploymentData, factory.PathIterator, context, source )
        {
            _contentItems = contentItems;
            // Deploy-anyway is listed before skip-machine; both resolutions share the same
            // deployment data and context.
            _possibleResolutions.Add( new DeploymentResolutionDeployAnyway( DeploymentData, factory.PathIterator, context ) );
            _possibleResolutions.Add( new DeploymentResolutionSkipMachine( DeploymentData, factory, context ) );
        }


        public override int Severity
        {
            get { return 8; }
        }


        public override String Description
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                // The machine name is looked up through FindMachine on every read.
                builder.Append( "The player machine '" + DeploymentData.FindMachine().Name + "' does not seem to be able to support" + Environment.NewLine + "the following content items:" + Environment.NewLine );
                int i = 0;
                foreach ( Content media in _contentItems )
                {
                    // The type shown comes from ContentDescriptor.MediaType, not from the runtime
                    // type.
                    builder.Append( "'" + media.Name + "' of type '" + ContentDescriptor.MediaType( media ) + "'" + Environment.NewLine );
                    // After appending the i-th item, the loop stops once five items are shown and
                    // more remain. For example, seven items give five names and "and more...",
                    // while exactly five give all five names with no suffix.
                    if ( ++i >= 5 && _contentItems.Count > i )
                    {
                        builder.Append( "and more..." + Environment.NewLine );
                        break;
                    }
                }
                builder.Append( Environment.NewLine + "Please make sure that all required third party components" + Environment.NewLine + "have been installed on that machine." );

                return builder.ToString();
            }
        }


        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append( "Player machine '" );
            builder.Append( DeploymentData.FindMachine().Name );
            builder.Append( "' does not seem to be able to support the following content item" );
            // The plural "items" is used only when there is more than one item.
            builder.Append( _contentItems.Count > 1 ? "s: " : ": " );
            // Last() requires at least one item; the last item is found by Equals, and the loop
            // below compares against it.
            Content lastMedia = _contentItems.Last();
            int i = 0;
            foreach ( Content media in _contentItems )
            {
                // With more than one item, the last one is introduced with " and "; with two
                // items, A and B, the result ends "'A' and 'B'.".
                builder.Append( media.Equals( lastMedia ) && _contentItems.Count > 1 ? " and '" : "'" );
                builder.Append( media.Name + "'" );
                // Commas follow the items other than the last only when there are more than two
                // items.
                if ( !media.Equals( lastMedia ) && _contentItems.Count > 2 )
                {
                    builder.Append( ", " );
                }
                // This uses the same five-item limit as Description, so a long list ends with "and
                // more..." before a closing period.
                if ( ++i >= 5 && _contentItems.Count > i )
                {
                    builder.Append( "and more..." );
                    break;
                }
            }
            builder.Append( "." );
            return builder.ToString();
        }


        public override IList<String> GetDisplayParameters()
        {
            // Display parameters are the machine name followed by a name and runtime type-name
            // pair for each item, with no five-item limit.
            IList<String> par = new List<String>() { DeploymentData.FindMachine().Name };
            foreach ( Content media in _contentItems )
            {
                par.Add( media.Name );
                par.Add( media.GetType().ToString() );
            }
            return par;
        }
    }
}
