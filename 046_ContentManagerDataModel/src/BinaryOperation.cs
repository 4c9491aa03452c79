/*
 * Represents one node of a boolean expression tree: two BooleanValue operands joined by a
 * BinaryOperator, plus a Not flag. Equals and GetHashCode compare the operator, the flag and both
 * operands, and Assign copies all four, either sharing or cloning the operands.
 * DependentPersistentItems adds the operands to the items persisted with the node. In XML the
 * operator is written as its name through SerializableOperator instead of as the enum.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Xml.Serialization;
using ContentManager.DataModel.Security;
using ContentManager.Util;
using ZalvaTro.Base;
using static ZalvaTro.Base.EqualsHelpers;


namespace ContentManager.DataModel
{
	[Serializable]
	public class BinaryOperation : BooleanValue
	{
		[ExternalProperty("property_leftValue")]
		public virtual BooleanValue Left
		{
			get { return _left; }
			set { this.ProcessChange(ref _left, value); }
		}

		[ExternalProperty("property_rightValue")]
		public virtual BooleanValue Right
		{
			get { return _right; }
			set { this.ProcessChange(ref _right, value); }
		}

		[ExternalProperty("property_binaryOperator")]
		[XmlIgnore]
		public virtual BinaryOperator Operator
		{
			get { return _operator; }
			set { _operator = value; }
		}

		/// <summary>
		/// The enum is kept out of XML and written as its name, for example "And". On read the text
		/// goes back through EnumUtils.Convert, with BinaryOperator.And as its third argument.
		/// </summary>
		[XmlElement("Operator")]
		public virtual string SerializableOperator
		{
			get { return Operator.ToString(); }
			set { Operator = EnumUtils.Convert(this, value, BinaryOperator.And); }
		}

		[ExternalProperty("property_not")]
		public virtual bool Not
		{
			get { return _not; }
			set { _not = value; }
		}


		public override bool Equals(object obj)
		{
			if (!(obj is BinaryOperation b))
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			if (Operator.Equals( b.Operator ))
			{
				if (Not.Equals( b.Not ))
				{
					if (EqualsHelpers.ObjectEquals(Left, b.Left ))
						return EqualsHelpers.ObjectEquals(Right, b.Right );
				}
			}

			return false;
		}

		public override int GetHashCode()
		{
			// The XOR of all four parts uses every field that Equals compares, so equal operations
			// always hash the same.
			return Operator.GetHashCode() ^ Not.GetHashCode() ^ EqualsHelpers.ObjectGetHashCode(Left) ^ EqualsHelpers.ObjectGetHashCode(Right);
		}

		public override void Assign(object source)
		{
			if (!ReferenceEquals(this, source))
			{
				base.Assign(source);
				var input = (BinaryOperation) source;
				// With Cloning set, the operands are copied via Clone. Otherwise both operations
				// share the same child objects.
				Left = Cloning ? this.Clone(input.Left) : input.Left;
				Right = Cloning ? this.Clone(input.Right) : input.Right;
				Operator = input.Operator;
				Not = input.Not;
			}
		}

		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				// A new list is built from the base items, then each non-null operand is appended.
				var dependents = new List<ILevel>(base.DependentPersistentItems);
				if (Left != null) dependents.Add(Left);
				if (Right != null) dependents.Add(Right);
				return dependents;
			}
		}

		private BinaryOperator _operator;
		private BooleanValue _left;
		private BooleanValue _right;
		private bool _not;
	}
}
