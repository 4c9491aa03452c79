/*
 * Defines one filter condition for an event list. It combines a subject (markup data, built-in
 * data or a plain field name), an operator and a comparison value. Operators are grouped into
 * numeric, date and text lists, and OperatorText gives each of them its display text. Equality and
 * hashing compare ExactlyMatches values by their text ignoring case, while other operators compare
 * values as objects. Assign copies or clones the subject and value, and DependentPersistentItems
 * reports the non-null nested parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Text;
using System.Xml.Serialization;

using ContentManager.Util;

using ZalvaTro.Base;

namespace ContentManager.DataModel
{
	[Serializable]
    public class EventListFilterRule : BooleanValue
    {
        /// <summary>
        /// Operators are grouped by the kind of value they compare; OperatorText has a case for
        /// every operator in these three lists.
        /// </summary>
        public static readonly List<EventListFilterOperator> NumericOperators = new List<EventListFilterOperator>(new[]
			{
				EventListFilterOperator.LessThan,
                EventListFilterOperator.LessThanOrEqualTo,
                EventListFilterOperator.Equals,
                EventListFilterOperator.GreaterThanOrEqualTo,
				EventListFilterOperator.GreaterThan,
                EventListFilterOperator.NotEqualTo
            });

        public static readonly List<EventListFilterOperator> DateOperators = new List<EventListFilterOperator>(new[]
            {
                EventListFilterOperator.OnSameDayAs,
                EventListFilterOperator.Before,
                EventListFilterOperator.OnOrBefore,
                EventListFilterOperator.After,
                EventListFilterOperator.OnOrAfter,
                EventListFilterOperator.OnSameDayOfWeekAs,
                EventListFilterOperator.BeforeOrAfter
            });

        public static readonly List<EventListFilterOperator> TextOperators = new List<EventListFilterOperator>(new[]
            {
                EventListFilterOperator.ExactlyMatches,
                EventListFilterOperator.Contains,
                EventListFilterOperator.StartsWith,
                EventListFilterOperator.EndsWith,
                EventListFilterOperator.DoesNotMatch
            });

        /// <summary>
        /// Starts empty, and the setter ignores null, so FieldName is never null.
        /// </summary>
        private string _fieldName = string.Empty;

        [ExternalProperty("property_fieldName")]
        public virtual string FieldName
        {
            get
            {
                return _fieldName;
            }
            set
            {
                if (value != null)
                {
                    _fieldName = value;
                }
            }
        }


        private FreeFormBuiltinData _builtinData = null;

		[ExternalProperty("property_builtInData")]
        public virtual FreeFormBuiltinData BuiltinData
        {
            get
            {
                return _builtinData;
            }
            set
            {
                ProcessChange(ref _builtinData, value);
            }
        }


        private FreeFormMarkupData _markupData = null;

		[ExternalProperty("property_markupData")]
        public virtual FreeFormMarkupData MarkupData
        {
            get
            {
                return _markupData;
            }
            set
            {
                ProcessChange(ref _markupData, value);
            }
        }


        private EventListFilterOperator _operator = EventListFilterOperator.ExactlyMatches;

		/// <summary>
		/// Set directly, without ProcessChange. Because of XmlIgnore, SerializableOperator carries
		/// this value in XML.
		/// </summary>
		[ExternalProperty("property_expressionOperator")]
		[XmlIgnore]
        public virtual EventListFilterOperator Operator
        {
            get
            {
                return _operator;
            }
            set
            {
                _operator = value;
            }
        }

		/// <summary>
		/// Written as the enum member name, for example "Contains". When read back, the text goes
		/// through EnumUtils.Convert with ExactlyMatches passed as the default.
		/// </summary>
		[XmlElement("Operator")]
		public virtual string SerializableOperator
		{
			get
			{
				return Operator.ToString();
			}
			set
			{
				Operator = EnumUtils.Convert(this, value, EventListFilterOperator.ExactlyMatches);
			}
		}


        private FilterRuleValue _value;

		[ExternalProperty("property_filterValue")]
        public virtual FilterRuleValue Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Null assignments are ignored and _value is written only here, so once the
                // constructor has set it, Value is never null; Equals, GetHashCode and
                // DependentPersistentItems rely on that.
                if (value != null)
                {
                    ProcessChange(ref _value, value);
                }
            }
        }

        /// <summary>
        /// Seeds a literal value of "Value" so a new rule always has a comparison value.
        /// </summary>
        public EventListFilterRule()
		{
		  var val = new FilterRuleLiteralValue {LiteralValue = "Value"};
		  Value = val;
		}

        public override bool Equals(Object obj)
		{
			EventListFilterRule rule = obj as EventListFilterRule;
			if (rule == null)
			{
				return false;
			}
		  if (ReferenceEquals(this, obj)) return true;

          // Operator, built-in data, markup data and field name must all match before the values
          // are compared.
          bool equals = this.Operator.Equals(rule.Operator) && 
              EqualsHelpers.ObjectEquals(this.BuiltinData, rule.BuiltinData) &&
              EqualsHelpers.ObjectEquals(this.MarkupData, rule.MarkupData) &&
              EqualsHelpers.ObjectEquals(this.FieldName, rule.FieldName);

          if( equals )
          {
              // Other operators compare values as objects. ExactlyMatches compares their text
              // ignoring case under the current culture, so literals that differ only by case
              // count as equal.
              if( this.Operator != EventListFilterOperator.ExactlyMatches )
              {
                  equals = EqualsHelpers.ObjectEquals(this.Value, rule.Value);
              }
              else
              {
                  // To make case-insensitive string comparison easy, compare by converting FilterRuleValue instances into
                  // Strings and doing a case-insensitive string comparison.
                  equals = string.Compare(this.Value.ToString(), rule.Value.ToString(), true) == 0;
              }
          }

		  return equals;
		}

        /// <summary>
        /// The hash includes Value by object hash, except for ExactlyMatches rules, which hash the
        /// value text ignoring case to agree with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            // StringComparer.CurrentCultureIgnoreCase matches the current-culture ignore-case
            // comparison in Equals, so rules that Equals treats as equal get the same hash.
            int valueHash = (this.Operator == EventListFilterOperator.ExactlyMatches)
                ? StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.Value.ToString() ?? string.Empty)
                : EqualsHelpers.ObjectGetHashCode( this.Value );
            return this.Operator.GetHashCode() ^ 
                EqualsHelpers.ObjectGetHashCode( this.BuiltinData ) ^ 
                EqualsHelpers.ObjectGetHashCode( this.MarkupData ) ^ 
                valueHash ^
                EqualsHelpers.ObjectGetHashCode(this.FieldName);
        }

        public override void Assign(Object source)
		{
			// base.Assign runs even for a null or self source. Rule fields are copied only
			// afterwards, and only from another EventListFilterRule.
			base.Assign(source);
			if (source != null && source != this)
			{
				var rule = source as EventListFilterRule;
				if (rule != null)
				{
					// With Cloning, nested data and the value are cloned instead of shared. A null
					// value from the source leaves the current Value in place because its setter
					// ignores null, and Operator is copied last, bypassing ProcessChange.
					BuiltinData = (Cloning) ? Clone(rule.BuiltinData) : rule.BuiltinData;
					MarkupData = (Cloning) ? Clone(rule.MarkupData) : rule.MarkupData;
					Value = (Cloning) ? Clone(rule.Value) : rule.Value;
					FieldName = rule.FieldName;
					Operator = rule.Operator;
				}
			}
		}

        /// <summary>
        /// Shows the rule's subject: markup data wins over built-in data, which wins over the field
        /// name. Example: a rule with only FieldName "City" returns "City".
        /// </summary>
        public override string ToString()
        {
            if( MarkupData != null )
            {
                return MarkupData.ToString();
            }

            if( BuiltinData != null )
            {
                return BuiltinData.ToString();
            }

            return FieldName;
        }

        /// <summary>
        /// Maps each operator to its display text, using symbols for numeric operators and words
        /// for date and text ones. An enum value without a case throws ArgumentException.
        /// </summary>
        public static string OperatorText(EventListFilterOperator op)
        {
            string text;

            switch (op)
            {
                case EventListFilterOperator.LessThan:
                    text = "<";
                    break;

                case EventListFilterOperator.LessThanOrEqualTo:
                    text = "≤";
                    break;

                case EventListFilterOperator.Equals:
                    text = "=";
                    break;

                case EventListFilterOperator.GreaterThanOrEqualTo:
                    text = "≥";
                    break;

                case EventListFilterOperator.GreaterThan:
                    text = ">";
                    break;

                case EventListFilterOperator.NotEqualTo:
                    text = "≠";
                    break;

                case EventListFilterOperator.OnSameDayAs:
                    text = "on same day as";
                    break;

                case EventListFilterOperator.Before:
                    text = "before";
                    break;

                case EventListFilterOperator.OnOrBefore:
                    text = "on or before";
                    break;

                case EventListFilterOperator.After:
                    text = "after";
                    break;

                case EventListFilterOperator.OnOrAfter:
                    text = "on or after";
                    break;

                case EventListFilterOperator.OnSameDayOfWeekAs:
                    text = "on same day of week as";
                    break;

                case EventListFilterOperator.BeforeOrAfter:
                    text = "before or after";
                    break;

                case EventListFilterOperator.ExactlyMatches:
                    text = "is";
                    break;

                case EventListFilterOperator.Contains:
                    text = "contains";
                    break;

                case EventListFilterOperator.StartsWith:
                    text = "starts with";
                    break;

                case EventListFilterOperator.EndsWith:
                    text = "ends with";
                    break;

                case EventListFilterOperator.DoesNotMatch:
                    text = "is not";
                    break;

                default:
                    throw new ArgumentException("Unknown EventListFilterOperator value: " + op.ToString());
            }

            return text;
        }

		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				// Adds the built-in data, markup data and value to the base dependents when each
				// is present.
				var dependants = new List<ILevel>(base.DependentPersistentItems);

				if (BuiltinData != null)
				{
					dependants.Add(BuiltinData);
				}
				if (MarkupData != null)
				{
					dependants.Add(MarkupData);
				}
				if (Value != null)
				{
					dependants.Add(Value);
				}
				return dependants;
			}
		}
	}
}
