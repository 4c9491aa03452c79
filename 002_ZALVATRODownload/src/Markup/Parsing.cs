/*
 * Static registry through which the markup code gets its parser, Live Data evaluator and NCalc
 * evaluator. The factories are shared across the process and must be registered before the
 * matching Create call or property read, which otherwise throws InvalidOperationException. Each
 * creation is handed to the registered factory or provider.
 */
using System;

namespace ZalvaTro.Download.Markup
{
    public static class Parsing
    {
        public const string HighlightedIndicesKey = "_HighlightedIndices";

        private static IMarkupParserFactory _parserFactory;
        private static LiveData.ILiveDataEvaluatorProvider _liveDataEvaluatorProvider;
        private static INCalcEvaluatorFactory _ncalcEvaluatorFactory;

        /// <summary>
        /// Stores the parser factory and evaluator provider together, replacing any earlier
        /// registration.
        /// </summary>
        public static void RegisterMarkupParserFactory(
            IMarkupParserFactory factory,
            LiveData.ILiveDataEvaluatorProvider liveDataEvaluatorProvider
        )
        {
            _parserFactory = factory;
            _liveDataEvaluatorProvider = liveDataEvaluatorProvider;
        }

        public static IMarkupParser CreateParser()
        {
            // Read into a local once, so the null check and the Create call use the same instance
            // even if the field is replaced meanwhile.
            var factory = _parserFactory;
            if (factory == null)
            {
                throw new InvalidOperationException("Cannot create markup parser. Parser factory has not been registered.");
            }

            return factory.Create();
        }

        public static LiveData.LiveDataEvaluator LiveDataEvaluator
        {
            get
            {
                var provider = _liveDataEvaluatorProvider;
                if (provider == null)
                {
                    throw new InvalidOperationException("Cannot create Live Data evaluator. Provider has not been registered.");
                }

                return provider.LiveDataEvaluator;
            }
        }
        
        /// <summary>
        /// Replaces any earlier factory.
        /// </summary>
        public static void RegisterNCalcEvaluatorFactory(INCalcEvaluatorFactory factory)
        {
            _ncalcEvaluatorFactory = factory;
        }

        internal static NCalcEvaluator CreateNCalcEvaluator()
        {
            var factory = _ncalcEvaluatorFactory;
            if (factory == null)
            {
                throw new InvalidOperationException("Cannot create NCalc evaluator. Evaluator factory has not been registered.");
            }

            return factory.Create();
        }
    }
}
