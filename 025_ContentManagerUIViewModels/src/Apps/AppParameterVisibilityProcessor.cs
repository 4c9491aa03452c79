using ContentManager.DataModel;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;
using static Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.UI.ViewModels.Apps
{
    /// <summary>
    /// Provides support for processing visibility expressions in App Parameters.
    /// </summary>
    public class AppParameterVisibilityProcessor
    {
        #region Class Data
        /// <summary>
        /// Object that allows lookup of data objects from unique ids.
        /// </summary>
        private readonly IDataLookupHelper _dataHelper;

        /// <summary>
        /// A synthetic player context to provide information for expression evaluation.
        /// </summary>
        private readonly IPlayerContext _context;

        /// <summary>
        /// A collection of visibility expressions that are activated by app parameters.
        /// </summary>
        private readonly Dictionary<string, List<AppParameterViewModel>> _activationMap;
        #endregion


        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="AppParameterVisibilityProcessor"/> class.
        /// </summary>
        /// <param name="dataHelper">The data helper.</param>
        public AppParameterVisibilityProcessor(IDataLookupHelper dataHelper)
        {
            // Initialize class data.
            _dataHelper = dataHelper;
            // The channel is created empty here; Initialize later replaces its variable
            // dictionary, so the context must not be evaluated before Initialize runs.
            var channel = new Channel();
            _context = new BasicContext(channel, dataHelper);
            _activationMap = new Dictionary<string, List<AppParameterViewModel>>();
        }
        #endregion


        #region Public Methods
        /// <summary>
        /// Initializes the specified all parameter view models.
        /// </summary>
        /// <param name="allParamViewModels">All parameter view models.</param>
        public void Initialize(IEnumerable<AppParameterViewModel> allParamViewModels)
        {
            // Build a list of only the parameters we're interested in. For now, this is any
            // variable referenced in a visibility expression by a control.
            var allParamsByName = new Dictionary<string, AppParameterViewModel>();
            // Later parameters with a duplicate name overwrite earlier ones, so only the last one
            // with a given name can activate visibility expressions.
            foreach (var paramViewModel in allParamViewModels)
            {
                allParamsByName[paramViewModel.Name] = paramViewModel;
            }

            // For the context channel, prepare the dictionary of device parameters by extracting all "Machine Variables"
            // used in visibility expressions and determining the proper value for each of those.
            var channel = _context.Channel;
            // Only variables that pass validation below get an entry, so expressions never see
            // values from parameters they do not reference.
            var deviceParams = new Dictionary<string, string>();

            // Start by iterating through all visibility expressions.
            var markupEvaluator = new Evaluator();
            // Parameters with a null or empty expression are never evaluated and keep whatever
            // visibility they already had.
            foreach (var visibilityControl in allParamViewModels.Where(x => !string.IsNullOrEmpty(x.VisibilityExpression)))
            {
                // Extract a list of all variable names.
                var variableNames = markupEvaluator.MachineVariables(visibilityControl.VisibilityExpression);

                // Validate all extracted variables are actually user variables. If the expression refers to any
                // variable that's not valid, we don't proceed any further with this app param.
                if (variableNames.All(x => ExpressionVariableIsValid(allParamsByName, x)))
                {
                    // Iterate through all extracted variable names and update the sets we're interested in.
                    foreach (var variableName in variableNames)
                    {
                        // Attempt to get an existing list of activated visibility elements.
                        AppParameterViewModel variableViewModel = allParamsByName[variableName];
                        List<AppParameterViewModel> activatedVisibilityElements;
                        // Each variable gets one shared list; storing it in the map before adding
                        // means later additions land in the same list by reference.
                        if (!_activationMap.TryGetValue(variableName, out activatedVisibilityElements))
                        {
                            activatedVisibilityElements = new List<AppParameterViewModel>();
                            _activationMap[variableName] = activatedVisibilityElements;
                        }

                        // Check if this visibility expression has already been activated by this variable.
                        // There are two justifications for checking. We will encounter variable names more than
                        // once if the same variable is used more than once in the same expression. Additionally,
                        // it is very likely that the same variable will activate the same visibility expression multiple
                        // times if the associated app parameter is a list (true/false).
                        //
                        // While it would be an error to subscribe to an event multiple times, it is OK to test for it here. 
                        // If the predicate test succeeds, we skip over the visibility expression because it has already 
                        // been activated by this variable.
                        bool alreadyActivatedByVariable = activatedVisibilityElements.Any(x => x.Name == variableName);
                        // The duplicate check compares list members by name against the variable
                        // name, so it only guards the subscription while the list holds no
                        // parameter with that name.
                        if (!alreadyActivatedByVariable)
                        {
                            // The visibility expression hasn't already been activated by this variable.
                            // Add (or re-add) it to the list (does not exist or stored in dict by reference).
                            activatedVisibilityElements.Add(visibilityControl);

                            // Subscribe to this variable's value changed event.
                            variableViewModel.ParameterValueChanged += ActivationParameter_ActivationParameterValueChanged;

                            // Set the initial value for this variable (to be used in the channel while evaluating markup).
                            deviceParams[variableName] = variableViewModel.StringResultValueWithFallback;
                        }
                    }
                }
            }

            // Update the channel's dictionary of device variables (used for expression evaluation).
            channel.Variables = deviceParams;

            // Evaluate all the visibility expressions for the first time, making sure that the visibility (enabled) state
            // is appropriately set or cleared for each element configured with visibility expressions.
            foreach (var visibilityControl in allParamViewModels.Where(x => !string.IsNullOrEmpty(x.VisibilityExpression)))
            {
                // Evaluation runs only after channel.Variables is assigned, so every expression
                // sees the initial values of all its variables.
                ProcessVisibilityExpressions(visibilityControl, markupEvaluator);
            }
        }
        #endregion


        #region Public Properties
        /// <summary>
        /// Gets the number of entries in the activation map.
        /// </summary>
        /// <value>
        /// The number of entries in the activation map.
        /// </value>
        public int ActivationMapCount
        {
            // A count of zero means no expression referenced any valid parameter, so no value
            // change will ever trigger re-evaluation.
            get { return _activationMap.Count; }
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// Handles the ActivationParameterValueChanged event of the ActivationParameter control.
        /// A parameter value has changed that in turn affects the visibility of some other dependent parameter.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ActivationParameter_ActivationParameterValueChanged(object sender, EventArgs e)
        {
            var activator = sender as AppParameterViewModel;
            List<AppParameterViewModel> dependentParams;
            // Changes from parameters that activate nothing, or from senders of another type, are
            // ignored.
            if (activator != null && _activationMap.TryGetValue(activator.Name, out dependentParams))
            {
                // Update the device parameter's value.
                var value = activator.StringResultValueWithFallback;
                // The channel value must be updated before the dependents are evaluated, or they
                // would see the old value.
                _context.Channel.Variables[activator.Name] = value;

                // Iterate through all dependent parameters, processing visibility expressions on each one.
                var markupEvaluator = new Evaluator();
                foreach (var dependent in dependentParams)
                {
                    ProcessVisibilityExpressions(dependent, markupEvaluator);
                }
            }
        }

        /// <summary>
        /// Processes the visibility expressions on the dependent parameter.
        /// </summary>
        /// <param name="dependentParameter">The dependent parameter.</param>
        /// <param name="markupEvaluator">The markup evaluator.</param>
        private void ProcessVisibilityExpressions(AppParameterViewModel dependentParameter, Evaluator markupEvaluator)
        {
            var visibilityExpression = dependentParameter.VisibilityExpression;
            var evaluated = markupEvaluator.Value(visibilityExpression, new LiveDataContainer(_context));
            bool boolResult;
            // Any result that does not parse as "true" or "false" leaves visibility unchanged and
            // is only logged.
            if (bool.TryParse(evaluated, out boolResult))
            {
                // Set the dependent visibility state based on whether or not is a dependent
                // variable state has changed.
                if (dependentParameter.IsVisible != boolResult)
                {
                    dependentParameter.IsVisible = boolResult;
                    // Edit mode is cleared only when visibility actually flips, so a re-evaluation
                    // with an unchanged result does not interrupt editing.
                    dependentParameter.IsInEditMode = false;
                }
            }
            else
            {
                Logger.WarnFormat("Expression {0} gave a non-boolean result {1}.", visibilityExpression, evaluated);
            }
        }

        /// <summary>
        /// Determines whether the specified expression variable name is a valid (user-defined) app parameter.
        /// </summary>
        /// <param name="allParamsByName">All params dictionary.</param>
        /// <param name="paramName">Name of the parameter.</param>
        /// <returns><c>true</c> if the name is a valid user-defined app parameter name; otherwise, <c>false</c>.</returns>
        private bool ExpressionVariableIsValid(IDictionary<string, AppParameterViewModel> allParamsByName, string paramName)
        {
            AppParameterViewModel unused;
            // A single unknown name makes the whole expression invalid, so that parameter is never
            // subscribed and keeps its current visibility.
            var result = allParamsByName.TryGetValue(paramName, out unused);
            if (!result)
            {
                Logger.WarnFormat("Expression variable '{0}' is not an app parameter.", paramName);
            }

            return result;
        }
        #endregion
    }
}
