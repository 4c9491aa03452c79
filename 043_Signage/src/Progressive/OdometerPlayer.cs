/*
 * Drives an odometer display for a slot topper content item. The constructor builds an
 * OdometerPlayerStateMachine and reads the Acceleration and Deceleration content variables, and a
 * play request starts asynchronous asset retrieval. Starting the player launches the state machine
 * and subscribes to the shared ProgressiveDataManager. The font, jackpot value, hit flag and
 * first-retrieval status are read through to the state machine, with null, zero or false defaults
 * while nothing is loaded. When the data manager reports activated rules, each rule becomes a
 * click behavior performed as a progressive trigger. Stopping unsubscribes and asks the state
 * machine to exit, and disposing releases its cached font.
 */
namespace Signage.Progressive
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ContentManager.DataModel;
    using ContentManager.Util;
    using ZalvaTro.Download;
    using ZalvaTro.Download.Context;
    using static Logging;
    using Signage.Assets;
    using Signage.Contents;

    /// <summary>
    ///  Player that displays the current odometer value.   Pulls data from the ProgressiveDataManager class.
    ///  AddProgressiveDataSource adds a Progressive data source and data retrieval from the metering source happens
    ///  in ProgressiveSourceStateMachine    
    /// </summary>
    public class OdometerPlayer : TypedContentPlayer<SlotTopperContent>
    {
        /// <summary>
        /// Default used when the Acceleration content variable is missing or does not parse as a
        /// float; ParseContentVariables may overwrite it once, during construction.
        /// </summary>
        private float _acceleration = 5f;
        
        /// <summary>
        /// Null until the state machine's font step has stored a cached document.
        /// </summary>
        public ZalvaTro.Download.Cache.CachedDocument CachedOdometerFont 
        { 
            get
            {return _stateMachine == null ? null : _stateMachine.OdometerFont; }
        }

        public bool IsFirstRetrievalComplete
        { get { return (_stateMachine != null && _stateMachine.IsFirstRetrivalComplete); } }

        private float _deceleration = 5f;

        private readonly OdometerPlayerStateMachine _stateMachine;

        /// <summary>
        /// Reads 0 until the state machine has received level info for the layout's first
        /// progressive.
        /// </summary>
        public ulong JackpotValue { get { return _stateMachine == null ? 0 : _stateMachine.JackpotValue; } }
		public bool IsJackpotHit { get { return (_stateMachine != null && _stateMachine.IsJackpotHit); } }
		
        public OdometerPlayer(SlotTopperContent content, InitialState state)
            : base(content, state)
        {
            // The state machine gets the scheduled content's rules and hands them to the
            // progressive source once that source has been added.
            _stateMachine = new OdometerPlayerStateMachine(content, Context, ScheduledContent.Rules);
            // Each variable is parsed in its own try block, so a failure reading one still lets
            // the other be applied.
            ParseContentVariables();
        }

        public float Acceleration { get { return _acceleration; } }
        public float Deceleration { get { return _deceleration; } }

        /// <summary>
        /// parse the acceleration and deceleration content variables
        /// </summary>
        private void ParseContentVariables()
        {
            try
            {
                string accelerationString;
                // The return value is ignored, and a null or empty string keeps the default. For
                // example, "7.5" sets 7.5 under a culture whose decimal separator is a dot, while
                // "fast" fails TryParse and leaves 5.
                Context.TryGetVariableValue("Acceleration", out accelerationString);
                float refAcceleration;
                if (!string.IsNullOrEmpty(accelerationString) && float.TryParse(accelerationString, out refAcceleration))
                {
                    _acceleration = refAcceleration;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error trying to get or parse the acceleration value of the odometer", ex);
            }

            try
            {
                string decelerationString;
                Context.TryGetVariableValue("Deceleration", out decelerationString);
                float refDeceleration;
                if (!string.IsNullOrEmpty(decelerationString) && float.TryParse(decelerationString, out refDeceleration))
                {
                    _deceleration = refDeceleration;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error trying to get or parse the deceleration value of the odometer", ex);
            }
        }

        private ProgressiveAssets TypedAssets { get { return (ProgressiveAssets)Assets; } }

        protected override PlayRequestResult HandlePlayRequested()
        {
            // Assets are sized to the host region's desired size and retrieved without waiting, so
            // the play request returns Start immediately.
            SetAssets(new ProgressiveAssets(TypedContent, Context, HostRegionPlayer.RuntimeProperties.DesiredSize));
            TypedAssets.RetrieveAsync();
            return PlayRequestResult.Start;
        }

        private void DataManager_StateMachineRulesActivated(object sender, ProgressiveDataManagerStateMachineRulesEventArgs e)
        {
            HandleStateMachineRulesActivated(e);
        }

        private void HandleStateMachineRulesActivated(ProgressiveDataManagerStateMachineRulesEventArgs e)
        {
            // Checked before marshalling and again when the posted call re-enters, so a player
            // disposed in between ignores the rules.
            if (IsDisposed)
            {
                return;
            }

            // The event arrives on whatever thread the data manager raised it on. The method
            // re-posts itself with BeginInvoke and returns, so the rest runs only where
            // InvokeRequired is false.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<ProgressiveDataManagerStateMachineRulesEventArgs>(HandleStateMachineRulesActivated), e);
                return;
            }

            // Rules are mapped in order to behaviors. Navigation types not handled below add
            // nothing, so the list can end up shorter than its capacity.
            var behaviors = new List<InteractiveClickBehavior>(e.Rules.Count());
            foreach (var rule in e.Rules)
            {
                switch (rule.NavigationType)
                {
                    case SlotTopperNavigationType.PlayContent:
                        // Addresses a specific content item by content, region and unique template
                        // ID; the PlayTemplate case below sets only the template ID.
                        behaviors.Add(new PlayContentClickBehavior()
                        {
                            Address = new ContentAddress()
                            {
                                ContentId = rule.ContentId.ToString(),
                                RegionId = rule.RegionId.ToString(),
                                TemplateId = rule.ContentUniqueTemplateId.ToString()
                            }
                        });
                        break;
                    case SlotTopperNavigationType.PlayTemplate:
                        behaviors.Add(new PlayContentClickBehavior()
                        {
                            Address = new ContentAddress() { TemplateId = rule.ContentUniqueTemplateId.ToString() }
                        });
                        break;
                    case SlotTopperNavigationType.SwitchToChannel:
                        // The command is named by class name. Its ChannelId argument is the
                        // deployment ID of the machine subscription whose channel GUID matches the
                        // rule, not the rule's GUID itself.
                        var behavior = new PlayerCommandBehavior() { CommandClassName = typeof(PlayerCommandOverrideChannel).Name };
                        var currentMachine = HostRegionPlayer.TemplatePlayer.PlaylistPlayer.Playlist.Machine;
                        if (currentMachine == null)
                        {
                            Logger.Error("OdometerPlayer: no machine found for playlist. Cannot invoke channel.");
                        }
                        else
                        {
                            var subscription = currentMachine.Subscriptions.FirstOrDefault(x => x.ChannelUniqueId.Equals(rule.ChannelId));
                            if (subscription == null)
                            {
                                Logger.Warn("OdometerPlayer: no subscription found matching channel GUID \"" + rule.ChannelId.ToString() + "\". Cannot invoke channel.");
                                // Leaves the switch without adding the behavior, so an unmatched
                                // channel is logged and skipped while the other rules still run.
                                break;
                            }

                            behavior.Arguments.Pairs["ChannelId"] = subscription.DeploymentId;
                            behaviors.Add(behavior);
                        }
                        break;
                }
            }
            // "This" is the player that gets asked to play on behalf of the progressive trigger
            foreach (var behavior in behaviors)
            {
                // Behaviors are performed only after every rule has been mapped, and each is
                // tagged as a play caused by a progressive trigger.
                TriggerHandler.PerformBehavior(behavior, Playlists.PlayReason.FromProgressiveTrigger());
            }
        }

        /// <summary>
        /// After the player starts, begin the state machine.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnAfterStart(AfterStartEventArgs e)
        {
            base.OnAfterStart(e);

            // The state machine starts first and the player subscribes afterwards; rule events
            // raised before the subscription are not delivered to this player.
            _stateMachine.Start();

            var dataMgr = ProgressiveDataManager.GetDataManager();
            dataMgr.StateMachineRulesActivated += new EventHandler<ProgressiveDataManagerStateMachineRulesEventArgs>(DataManager_StateMachineRulesActivated);
        }

        protected override void OnStarting(StartingEventArgs e)
        {
            // Cancelling here keeps the player from starting with an empty progressives list,
            // which the state machine reads with First() and which would throw on an empty list.
            if (0 == TypedContent.Layout.Progressives.Count())
            {
                e.Operation.Cancel("OdometerPlayer: Unable to launch because no progressives exist in the content layout.");
            }

            base.OnStarting(e);
        }

        /// <summary>
        /// Stop the state machine before we stop the content player.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStopping(StopEventArgs e)
        {
            var dataMgr = ProgressiveDataManager.GetDataManager();
            // Removal works with a new delegate instance because delegates compare equal by target
            // and method. Unsubscribing first stops rule events from reaching a stopping player.
            dataMgr.StateMachineRulesActivated -= new EventHandler<ProgressiveDataManagerStateMachineRulesEventArgs>(DataManager_StateMachineRulesActivated);

            _stateMachine.RequestExit();
            base.OnStopping(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_stateMachine != null)
                {
                    // Releases the cached odometer font held by the state machine.
                    _stateMachine.Close();
                }
            }

            base.Dispose(disposing);
        }
    }
}
